/*
 * Translates error replies from the marketplace API into the shared ItemError catalogue, and
 * reacts to a few of those errors on the article being sent. MapError looks first at the numeric
 * code, then at the exact message text, then at two message fragments, and builds an unnamed error
 * from the text if none of these match. HandleError takes the resulting error code. For a missing
 * shipping group it resets that group to "1" in the stored settings and on the article. For a
 * duplicate variant value it deletes the article. The connector also checks every configured API
 * key and declares no required base, article or category fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Common.Settings.Access;

namespace Draderel.Marketplace.Rakuten
{
	public partial class RakutenConnector : BatchMarketplaceConnector
	{
		/// <summary>
		/// Returns the catalogue error for a reply. A known code always wins over the message, so
		/// code 1030 gives PortalCategoryNotFound whatever the text says. The method, param1 and
		/// param2 arguments are not read here.
		/// </summary>
		public override ItemError MapError(string method, string message, int code, object param1 = null, object param2 = null)
		{
			// Several codes share one result, because different endpoints report the same problem.
			// For example, 1010, 1225, 2240 and 2325 all become IsbnNotValid.
			switch (code)
			{
				case 1005:
				case 2215:
					return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
				case 1010:
				case 1225:
				case 2240:
				case 2325:
					return ItemError.Artikel.Allgemeines.IsbnNotValid;
				case 1011:
				case 1230:
				case 2241:
				case 2330:
					return ItemError.Artikel.Allgemeines.EanNotValid;
				case 1015:
				case 2245:
					return ItemError.Artikel.Allgemeines.ShippingGroupNotFound;
				case 1020:
				case 1220:
				case 2220:
				case 2320:
					return ItemError.Artikel.Preise.ReducedPriceMustBeSmallerNormalPrice;
				case 1030:
				case 2231:
					return ItemError.Artikel.Allgemeines.PortalCategoryNotFound;
				case 1031:
				case 4005:
				case 4110:
				case 4210:
				case 4310:
				case 4410:
					return ItemError.Kategorien.CategoryNotFound;
				case 1105:
				case 1205:
				case 1305:
				case 1405:
				case 1505:
				case 2205:
				case 2305:
				case 2380:
				case 2505:
				case 2905:
				case 4315:
				case 4415:
					return ItemError.Artikel.Allgemeines.ShopIdNotFound;
				case 1106:
					return ItemError.Artikel.Bilder.GotNoPictureUrlOrBytes;
				case 1110:
				case 1210:
				case 1310:
				case 1415:
				case 1420:
				case 1510:
				case 2210:
				case 2355:
				case 2375:
				case 2510:
				case 2915:
				case 2920:
				case 4320:
				case 4420:
					return ItemError.Artikel.Allgemeines.ArticleNotFound;
				case 1115:
					return ItemError.Artikel.Bilder.ReplacingPictureNotFound;
				case 1119:
					return ItemError.Artikel.Bilder.Max5PicturesAllowed;
				case 1120:
					return ItemError.Artikel.Bilder.Max10PicturesAllowed;
				case 1123:
					return ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl;
				case 1124:
				case 5008:
					return ItemError.Artikel.Bilder.PictureFormatNotAllowedUnknown;
				case 1125:
					return ItemError.Artikel.Bilder.PictureCouldntBeStored;
				case 1130:
					return ItemError.Artikel.Bilder.ArticleAlreadyGotPicture;
				case 1212:
				case 2360:
				case 2390:
				case 2391:
					return ItemError.Artikel.Varianten.VariantPropertyMissing;
				case 1215:
				case 2315:
					return ItemError.Artikel.Varianten.VariantNoIsNotUnique;
				case 2385:
				case 2386:
					return ItemError.Artikel.Varianten.VariantPropertyAlreadyInserted;
				case 1410:
					return ItemError.Artikel.Attribute.CrossSellingIdMissing;
				case 1425:
					return ItemError.Artikel.Attribute.CrossSellingAndArticleMustBeDifferent;
				case 4105:
				case 4205:
				case 4305:
				case 4405:
					return ItemError.Kategorien.CategoryIdIsMissing;
				case 1605:
				case 1610:
				case 1611:
				case 3210:
				case 3211:
					return ItemError.Sonstiges.NeedleMissing;
				case 1606:
					return ItemError.Sonstiges.OrderMissing;
				case 2212:
					return ItemError.Artikel.Varianten.PropertyNotAllowedOnArticleWithVariants;
				case 2222:
					return ItemError.Artikel.Bilder.ArticleNotVisibleWithoutPictures;
				case 2232:
					return ItemError.Artikel.Allgemeines.PortalCategoryCantChanged;
				case 2310:
				case 2710:
					return ItemError.Artikel.Varianten.VariantNotFound;
				case 2335:
					return ItemError.Artikel.Varianten.VariantPropertyMissing;
				case 2370:
					return ItemError.Artikel.Varianten.VariantPropertyMissing;
				case 2395:
					return ItemError.Artikel.Varianten.PropertyChangeNotAllowed;
				case 2405:
					return ItemError.Artikel.Attribute.AttributePropertyOrValueMissing;
				case 2410:
					return ItemError.Artikel.Attribute.AttributeNotFound;
				case 2605:
					return ItemError.Artikel.Bilder.PictureNotFound;
				case 2705:
					return ItemError.Artikel.Varianten.VariantShopIdMissing;
				case 2910:
					return ItemError.Artikel.Attribute.CrossSellingIdNotFound;
				case 3005:
					return ItemError.Artikel.Attribute.AttributeIdMissing;
				case 3205:
					return ItemError.Sonstiges.SearchFieldIsInvalid;
				case 3206:
					return ItemError.Sonstiges.OrderIsInvalid;
				case 3207:
					return ItemError.Sonstiges.NeedleIsInvalid;
				case 3305:
				case 3605:
				case 3705:
				case 3751:
				case 4505:
				case 4605:
					return ItemError.Bestellungen.OrderNotFound;
				case 3710:
					return ItemError.Bestellungen.OrderIsntEditable;
				case 3716:
					return ItemError.Bestellungen.TrackingInvalid;
				case 3752:
					return ItemError.Bestellungen.OrderAlreadySent;
				case 3753:
					return ItemError.Bestellungen.OrderAlreadyCancelled;
				case 3754:
					return ItemError.Bestellungen.OrderCancelIsToEarly;
				case 3905:
				case 4115:
					return ItemError.Kategorien.ParentCategoryNotFound;
				case 3910:
					return ItemError.Kategorien.CategoryNoIsNotUnique;
				case 15:
					return ItemError.Sonstiges.Authentifizierung.ApiKeyInvalid;
				case 16:
					return ItemError.Sonstiges.Authentifizierung.ApiKeyMissing;
				case 18:
					return ItemError.Sonstiges.Authentifizierung.ApiKeyIsBlocked;
				case 20:
					return ItemError.Sonstiges.Authentifizierung.ApiKeyExhaustedToday;
				case 10:
					return ItemError.Sonstiges.Kommunikation.ApiMethodNotValid;
				case 30:
					return ItemError.Sonstiges.Kommunikation.ApiMethodNotValid;
				case 39:
					return ItemError.Sonstiges.Kommunikation.ApiInternalError;
				case 40:
					return ItemError.Sonstiges.Kommunikation.ParameterIsMissing;
				case 4702:
					return ItemError.Logistican.LogistikerNotSupported;
				case 4704:
					return ItemError.Logistican.TrackingAlreadySet;
				case 4801:
					return ItemError.Logistican.AlreadyInLogistics;
			}

			// The message is only consulted when no code case matched, such as a code of 0 or an
			// unlisted one. The match is exact and case-sensitive, so a message with extra spaces,
			// another casing or a different trailing URL falls through to the fragment checks
			// below.
			switch (message)
			{
				case "Die Artikel-Nummer ist im Produkt-Bestand bereits vorhanden":
					return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
				case "Die ISBN-Nummer ist ungültig":
					return ItemError.Artikel.Allgemeines.IsbnNotValid;
				case "Die EAN-Nummer ist ungültig":
					return ItemError.Artikel.Allgemeines.EanNotValid;
				case "Die Versandgruppe konnte nicht gefunden werden":
					return ItemError.Artikel.Allgemeines.ShippingGroupNotFound;
				case "Der reduzierte Preis ist nicht günstiger als der Standard-Preis":
					return ItemError.Artikel.Preise.ReducedPriceMustBeSmallerNormalPrice;
				case "Die Rakuten-Kategorie konnte nicht gefunden werden":
				// Some replies add a documentation URL straight after the sentence, so each URL
				// form needs its own case next to the bare sentence.
				case "Der Parameter \"tradoria_category_id\" besitzt einen ungültigen Wert(http://webservice.rakuten.de/documentation/howto/param)":
					return ItemError.Artikel.Allgemeines.PortalCategoryNotFound;
				case "Die Shop-Kategorie konnte nicht gefunden werden":
					return ItemError.Kategorien.CategoryNotFound;
				case "Die Produkt-ID oder Artikel-Nummer wurde nicht übergeben":
					return ItemError.Artikel.Allgemeines.ShopIdNotFound;
				case "Der URL oder Image-Parameter wurde nicht übergeben":
					return ItemError.Artikel.Bilder.GotNoPictureUrlOrBytes;
				case "Das Produkt konnte nicht gefunden werden":
					return ItemError.Artikel.Allgemeines.ArticleNotFound;
				case "Das Cross-Selling-Produkt konnte nicht gefunden werden":
					return ItemError.Artikel.Attribute.CrossSellingIdNotFound;
				case "Das zu ersetzende Bild konnte nicht gefunden werden":
					return ItemError.Artikel.Bilder.ReplacingPictureNotFound;
				case "Die maximale Anzahl von 5 Bildern ist erreicht":
					return ItemError.Artikel.Bilder.Max5PicturesAllowed;
				case "Die maximale Anzahl von 10 Bildern ist erreicht":
					return ItemError.Artikel.Bilder.Max10PicturesAllowed;
				case "Das Bild konnte von der URL nicht heruntergeladen werden":
					return ItemError.Artikel.Bilder.PictureCouldntBeLoadedFromUrl;
				case "Das Bild besitzt ein ungültiges Format. Erlaubt sind JPG, GIF und PNG":
				case "Dieses Format wird nicht unterstützt. Bitte verwenden Sie .gif, .jpg oder .png":
					return ItemError.Artikel.Bilder.PictureFormatNotAllowedUnknown;
				case "Das Bild konnte nicht gespeichert werden":
					return ItemError.Artikel.Bilder.PictureCouldntBeStored;
				case "Das Bild ist dem Produkt bereits zugewiesen":
				// The same message comes in three forms: bare, with the URL suffix, and with both
				// an "Error 1130:" prefix and the suffix. All three map to
				// ArticleAlreadyGotPicture.
				case "Error 1130: Das Bild ist dem Produkt bereits zugewiesen(http://webservice.rakuten.de/documentation/method/add_product_image)":
				case "Das Bild ist dem Produkt bereits zugewiesen(http://webservice.rakuten.de/documentation/method/add_product_image)":
					return ItemError.Artikel.Bilder.ArticleAlreadyGotPicture;
				case "Die Varianten-Bezeichnung wurde nicht übergeben":
				case "Der Varianten-Name wurde nicht übergeben":
				case "Das Schema ist nicht vollständig, es fehlt eine Definition":
					return ItemError.Artikel.Varianten.VariantPropertyMissing;
				case "Die Varianten-Artikel-Nummer ist im Produkt-Bestand bereits vorhanden":
					return ItemError.Artikel.Varianten.VariantNoIsNotUnique;
				case "Die Variantendefinition muss eindeutig sein, es wurde ein Duplikat gefunden":
					return ItemError.Artikel.Varianten.VariantPropertyAlreadyInserted;
				case "Die Cross-Selling-Produkt-ID oder Cross-Selling-Artikel-Nummer wurde nicht übergeben":
					return ItemError.Artikel.Attribute.CrossSellingIdMissing;
				case "Das Produkt und das Cross-Selling-Produkt dürfen nicht identisch sein":
					return ItemError.Artikel.Attribute.CrossSellingAndArticleMustBeDifferent;
				case "Die Shop-Kategorie-ID oder die externe Shop-Kategorie-ID wurde nicht übergeben":
					return ItemError.Kategorien.CategoryIdIsMissing;
				case "Das Such-Feld konnte nicht gefunden werden":
				case "Das Such-Feld zur Suche konnte nicht gefunden werden":
				case "Die Suche zum Such-Feld konnte nicht gefunden werden":
				case "Das Such-Feld zur Suche wurde nicht übergeben":
				case "Die Suche zum Such-Feld wurde nicht übergeben":
					return ItemError.Sonstiges.NeedleMissing;
				case "Die Sortierung konnte nicht gefunden werden":
					return ItemError.Sonstiges.OrderMissing;
				case "Der Parameter ist bei einem Produkt mit Varianten nicht gültig":
					return ItemError.Artikel.Varianten.PropertyNotAllowedOnArticleWithVariants;
				case "Das Produkt kann wegen fehlenden Bildern nicht sichtbar werden":
					return ItemError.Artikel.Bilder.ArticleNotVisibleWithoutPictures;
				case "Die Rakuten-Kategorie wurde von Rakuten zugeordnet und kann somit nicht verändert werden":
					return ItemError.Artikel.Allgemeines.PortalCategoryCantChanged;
				case "Die Variante konnte nicht gefunden werden":
					return ItemError.Artikel.Varianten.VariantNotFound;
				case "Für das Produkt sind noch keine Varianten festgelegt":
					return ItemError.Artikel.Varianten.VariantPropertyMissing;
				case "Das Produkt hat bereits Produktvariationen, eine Änderung des Schemas ist nicht möglich":
					return ItemError.Artikel.Varianten.PropertyChangeNotAllowed;
				case "Die Attribut-Bezeichnung oder der Attribut-Wert wurde nicht übergeben":
					return ItemError.Artikel.Attribute.AttributePropertyOrValueMissing;
				case "Das Attribut konnte nicht gefunden werden":
					return ItemError.Artikel.Attribute.AttributeNotFound;
				case "Das Produkt-Bild konnte nicht gefunden werden":
					return ItemError.Artikel.Bilder.PictureNotFound;
				case "Die Varianten-ID oder Varianten-Artikel-Nummer wurde nicht übergeben":
					return ItemError.Artikel.Varianten.VariantShopIdMissing;
				case "Die Cross-Selling-ID oder Cross-Selling-Artikel-Nummer konnte nicht gefunden werden":
					return ItemError.Artikel.Attribute.CrossSellingIdNotFound;
				case "Die Attribut-ID oder die Attribut-Bezeichnung wurde nicht übergeben":
					return ItemError.Artikel.Attribute.AttributeIdMissing;
				case "Das angegebene Such-Feld ist nicht bekannt":
					return ItemError.Sonstiges.SearchFieldIsInvalid;
				case "Die angegebene Sortierung ist nicht bekannt":
					return ItemError.Sonstiges.OrderIsInvalid;
				case "Zu einem Suchparameter wurde ein ungültiger Wert übergeben.":
					return ItemError.Sonstiges.NeedleIsInvalid;
				case "Die Bestellung konnte nicht gefunden werden":
					return ItemError.Bestellungen.OrderNotFound;
				case "Die Bestellung befindet sich nicht im Bearbeitungs-Modus":
					return ItemError.Bestellungen.OrderIsntEditable;
				case "Die Tracking-Informationen wurden nicht korrekt übergeben.":
					return ItemError.Bestellungen.TrackingInvalid;
				case "Die Bestellung ist bereits versendet und kann nicht mehr storniert werden.":
					return ItemError.Bestellungen.OrderAlreadySent;
				case "Die Bestellung ist bereits storniert.":
					return ItemError.Bestellungen.OrderAlreadyCancelled;
				case "Die Bestellung kann noch nicht storniert werden, dies ist erst ungefähr 15 Minuten nach dem Anlegen möglich.":
					return ItemError.Bestellungen.OrderCancelIsToEarly;
				case "Die Eltern-Shop-Kategorie konnte nicht gefunden werden":
					return ItemError.Kategorien.ParentCategoryNotFound;
				case "Die externe Shop-Kategorie-ID ist bereits vergeben":
					return ItemError.Kategorien.CategoryNoIsNotUnique;
				case "Der Händler-Schlüssel ist ungültig":
					return ItemError.Sonstiges.Authentifizierung.ApiKeyInvalid;
				case "Der Händler-Schlüssel konnte nicht gefunden werden":
					return ItemError.Sonstiges.Authentifizierung.ApiKeyMissing;
				case "Der Händler-Schlüssel ist vom Rakuten-Händler gesperrt worden":
					return ItemError.Sonstiges.Authentifizierung.ApiKeyIsBlocked;
				case "Das tägliche Anfrage-Limit wurde erreicht":
					return ItemError.Sonstiges.Authentifizierung.ApiKeyExhaustedToday;
				case "Der Aufbau der URL zur API-Methode ist ungültig":
				case "Die API-Methode konnte nicht gefunden werden":
					return ItemError.Sonstiges.Kommunikation.ApiMethodNotValid;
				case "Interner Fehler beim Aufruf der API-Methode":
					return ItemError.Sonstiges.Kommunikation.ApiInternalError;
				// Missing read rights and missing write rights are both reported as
				// ApiKeyHasntRights. This result can only come from the text, because no code case
				// above returns it.
				case "Die API-Methode kann wegen fehlenden Schreibrechten nicht ausgeführt werden":
				case "Die API-Methode kann wegen fehlenden Leserechten nicht ausgeführt werden":
					return ItemError.Sonstiges.Authentifizierung.ApiKeyHasntRights;
				case "Der Parameter \"value\" besitzt einen ungültigen Wert(http://webservice.rakuten.de/documentation/howto/param)":
					return ItemError.Sonstiges.Kommunikation.ParameterHasInvalidValue;
				case "Carrier stimmt nicht mit den verfügbaren Werte überein.":
					return ItemError.Logistican.LogistikerNotSupported;
				case "Zu dieser Bestellung wurde bereits eine Tracking Nummer hinzugefügt.":
					return ItemError.Logistican.TrackingAlreadySet;
			}
			// Message reaches this point only when the code matched nothing. A null message would
			// pass both switches but throw on Contains, so it has to be non-null for unknown
			// codes. The duplicate-variant fragment is tested first. A message holding both
			// fragments therefore becomes VariantValueAlreadyInserted, which HandleError then
			// deals with.
			if (message.Contains("gleiche Merkmalen existiert bereits"))
				return ItemError.Artikel.Varianten.VariantValueAlreadyInserted;
			// Catches the many "parameter X has an invalid value" texts whose parameter name
			// varies. Only the exact "value" and "tradoria_category_id" variants are matched
			// earlier.
			if (message.Contains("besitzt einen ungültigen Wert"))
				return ItemError.Sonstiges.Kommunikation.ParameterHasInvalidValue;

			// An unrecognised reply still yields an error that carries the raw message, built with
			// the false flag, so the caller always receives a non-null result.
			return new ItemError(message, false);
		}

		/// <summary>
		/// Tries to repair the article after a mapped error. It returns false only when the repair
		/// itself fails. Codes that need no handling, and the shipping-group case where the group
		/// is already "1", return true without any change.
		/// </summary>
		public override bool HandleError(Artikel artikel, long errorCode)
		{
			if (errorCode == ItemError.Artikel.Allgemeines.ShippingGroupNotFound.Code)
			{
				// Picks the group in this order: the "versandgruppe" attribute, then the
				// "versandkostengruppe" attribute, then the group mapped to the article's shipping
				// class, and finally "1". Example: with no attributes set and class 3 mapped to
				// "B", the group is "B".
				var shippingGroup = artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe", rd.VersandKlassenMapping.Get((long)artikel.VersandKlasse, "1")));

				// "1" is the fallback group, so an article already on it has nothing to reset, and
				// the method falls through to return true.
				if (!shippingGroup.Equals("1"))
				{
					try
					{
						// Matching keys are gathered first and written afterwards, so the mapping
						// is not changed while it is being enumerated. Example: with {1:"A",
						// 2:"A", 3:"1"} and group "A", keys 1 and 2 are collected and both set to
						// "1".
						List<long> keys = new List<long>();

						foreach (KeyValuePair<long, string> da in rd.VersandKlassenMapping)
						{
							if (da.Value.Equals(shippingGroup))
								keys.Add(da.Key);
						}

						// Settings are only saved when at least one shipping class pointed at the
						// rejected group.
						if (keys.Count > 0)
						{
							foreach (long key in keys)
							{
								if (rd.VersandKlassenMapping.ContainsKey(key))
									rd.VersandKlassenMapping[key] = "1";
							}

							// Saves the whole settings object rd for this connector, so later
							// articles in the same shipping class already use group "1".
							SettingsConnector.SaveSettings(this.unicorn, typeof(RakutenConnector).Name, Marketplaces.Rakuten, rd, true);
						}
					}
					catch (Exception ex)
					{
						// A failed settings update is only logged. The article is still moved to
						// group "1" below, so this send can be retried even if the stored mapping
						// stays unchanged.
						Log.Warning(ex, this.Shop);
					}

					try
					{
						// The article's own attribute overrides the class mapping when the group
						// is looked up again. If adding it throws, the error counts as unhandled.
						artikel.FunktionsAttribute.Add("versandgruppe", "1");
					}
					catch
					{
						return false;
					}
				}
			}

			// After a duplicate variant-value error the article is removed from the marketplace.
			// The first callback, which gets the deleted articles, is ignored, and any report
			// through the error callback marks the handling as failed.
			if (errorCode == ItemError.Artikel.Varianten.VariantValueAlreadyInserted.Code)
			{
				bool handled = true;

				DeleteArtikel(artikel, ats => { },
					errors =>
					{
						handled = false;
					});
				// Handled is read as soon as DeleteArtikel returns. It therefore reflects a
				// failure only if the error callback has already run by then.
				return handled;
			}

			return true;
		}

		/// <summary>
		/// Returns false for missing settings or access data that cannot be converted to
		/// RakutenAccess. Otherwise it checks each stored key with the single-key overload and
		/// stops at the first one that fails. An empty key list validates as true.
		/// </summary>
		public override bool ValidateCredentials(ShopSettings shopSettings)
		{
			if (shopSettings == null)
				return false;

			RakutenAccess accessData = shopSettings.Access.To<RakutenAccess>();
			if (accessData == null)
				return false;

			foreach (var apiKey in accessData.Keys)
				if (!this.ValidateCredentials(apiKey, null, null, null))
					return false;
			return true;
		}

		/// <summary>
		/// Returns a new empty list on every call, so callers can change it without affecting other
		/// calls. The same holds for the two methods below.
		/// </summary>
		public override List<Common.Enums.ArtikelBaseFields> AssertBase()
		{
			return new List<Common.Enums.ArtikelBaseFields>();
		}

		/// <summary>
		/// No article fields are declared as required for this connector.
		/// </summary>
		public override List<Common.Enums.ArtikelFields> AssertArtikel()
		{
			return new List<Common.Enums.ArtikelFields>();
		}

		/// <summary>
		/// No category fields are declared as required for this connector.
		/// </summary>
		public override List<Common.Enums.KategorieFields> AssertKategorien()
		{
			return new List<Common.Enums.KategorieFields>();
		}
	}
}
