/*
 * Part of a marketplace connector that turns numeric platform error codes into the shared
 * ItemError catalogue, lists shipping class names, checks login data, and declares which fields
 * must be present. MapError tries the code switch first, then a message text check, and then the
 * base class mapping. The settings-based ValidateCredentials unpacks user and password and hands
 * them to the object overload. That overload stores them as the connector's access, sends a small
 * orders request, and treats only HTTP 401 or 403 replies as invalid credentials.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket
{
	public partial class MeinPaketConnector : BatchMarketplaceConnector
	{
		/// <summary>
		/// Several codes collapse onto one error: for example 1006 and 1007 both give
		/// ParameterNotValid, and 1005, 1032 and 402 all give ArticleNotFound. A matched case
		/// returns at once. param1 and param2 are used only when the call falls through to the base
		/// mapping.
		/// </summary>
		public override ItemError MapError(string method, string message, int code, object param1 = null, object param2 = null)
		{
			switch (code) {
				case 1:
					return ItemError.Sonstiges.InternalSonstiges;
				case 2:
					return ItemError.Sonstiges.Unknown;
				case 4:
					return ItemError.Sonstiges.Authentifizierung.CredentialsInvalid;
				case 104:
					return ItemError.Artikel.Varianten.VariantDeletionNotAllowed;
				case 402:
					return ItemError.Artikel.Allgemeines.ArticleNotFound;
				case 1001:
					return ItemError.Kategorien.ParentCategoryNotFound;
				case 1002:
					return ItemError.Kategorien.CategoryNotFound;
				case 1003:
					return ItemError.Artikel.Allgemeines.PortalCategoryNotFound;
				case 1004:
					return ItemError.Kategorien.CategoryNotFound;
				case 1005:
					return ItemError.Artikel.Allgemeines.ArticleNotFound;
				case 1006:
				case 1007:
					return ItemError.Artikel.Allgemeines.ParameterNotValid;
				case 1008:
					return ItemError.Artikel.Beschreibungen.DescriptionNotFound;
				case 1009:
					return ItemError.Artikel.Allgemeines.PortalCategoryNotFound;
				case 1010:
					return ItemError.Artikel.Preise.PriceMustBeGreater0;
				case 1011:
					return ItemError.Artikel.Allgemeines.AvailabilityMustBeGreater0;
				case 1012:
					return ItemError.Artikel.Preise.TaxError;
				case 1013:
					return ItemError.Artikel.Allgemeines.LieferzeitInvalid;
				case 1014:
					return ItemError.Artikel.Preise.InvalidBasepriceUnit;
				case 1015:
					return ItemError.Artikel.Preise.PriceMustBeGreater0;
				case 1016:
					return ItemError.Artikel.Allgemeines.AvailabilityMustBeGreater0;
				case 1017:
					return ItemError.Artikel.Allgemeines.LieferzeitInvalid;
				case 1018:
					return ItemError.Artikel.Preise.InvalidBasepriceVolume;
				case 1024:
				case 1025:
					return ItemError.Sonstiges.Format.InvalidFormatDateTime;
				case 1029:
					return ItemError.Artikel.Allgemeines.EanNotValid;
				case 1032:
					return ItemError.Artikel.Allgemeines.ArticleNotFound;
				case 1033:
					return ItemError.Artikel.Allgemeines.ArticleIsLocked;
				case 1035:
					return ItemError.Artikel.Allgemeines.PortalCategoryInvalid;
				case 1036:
					return ItemError.Sonstiges.InternalSonstiges;
				case 1037:
				case 1038:
					return ItemError.Kategorien.CategoryAlreadyExists;
				case 1039:
					return ItemError.Sonstiges.InternalSonstiges;
				case 1040:
					return ItemError.Artikel.Beschreibungen.DescriptionNotFound;
				case 1041:
				case 1042:
				case 1043:
					return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
				case 1044:
					return ItemError.Artikel.Allgemeines.ArticleProductDataInvalid;
				case 1045:
					return ItemError.Sonstiges.Kommunikation.DailyApiLimitReached;
				case 1048:
					return ItemError.Sonstiges.InternalSonstiges;
				case 1049:
					return ItemError.Kategorien.CategoryNotFound;
				case 1050:
					return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
				case 1051:
					return ItemError.Artikel.Allgemeines.ParameterNotValid;
				case 1053:
					return ItemError.Artikel.Preise.BasepriceUnitIsMissing;
				case 1055:
					return ItemError.Artikel.Allgemeines.ShopIdIsMissing;
				case 1058:
					return ItemError.Artikel.Bilder.GotNoPictureUrlOrBytes;
				case 3001:
					return ItemError.Kategorien.CategoryMustBeEmpty;
				case 4010:
					return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
				case 4022:
					return ItemError.Artikel.Allgemeines.ArticleIsLocked;
				case 4027:
					return ItemError.Artikel.Allgemeines.EanNotUnique;
				case 5002:
					return ItemError.Artikel.Varianten.VariantNotFound;
				case 5009:
					// Es wurde ein VariantItem übergeben das nicht in der Plattform vorhanden ist
					return ItemError.Artikel.Varianten.VariantNotFound;
				case 5017:
					// Es wurde versucht ein VariantItemValue einzufügen, dass schon vergeben ist
					return ItemError.Artikel.Varianten.VariantValueAlreadyInserted;
				case 6001:
					return ItemError.Bestellungen.OrderNotFound;
				case 6003:
					return ItemError.Bestellungen.OrderStateAlreadySet;
				case 6008:
					return ItemError.Bestellungen.ProductNotfound;
				case 6012:
					return ItemError.Bestellungen.ProductAlreadySent;
				case 6017:
					return ItemError.Bestellungen.OrderNotFound;
				case 6018:
					return ItemError.Bestellungen.ProductNotfound;
				case 6029:
					return ItemError.Bestellungen.OrderSentIsToEarly;
				case 6030:
					return ItemError.Bestellungen.TrackingIsMissing;
				case 6031:
					return ItemError.Bestellungen.TrackingInvalid;
				case 6032:
					return ItemError.Bestellungen.SentNotPossibleBecauseOrderCancelled;
				case 6036:
					return ItemError.Bestellungen.OrderIdIsMissing;
				case 8001:
					return ItemError.Artikel.Allgemeines.ShopIdNotFound;
				case 8008:
					return ItemError.Artikel.Preise.PriceMustBeGreater0;
				case 9008:
					return ItemError.Artikel.Beschreibungen.DescriptionNotFound;
			}
			// This is reached only when the code matched no case. For example, code 9999 with a
			// message containing this sentence gives ArticleNotFound. Because && short-circuits,
			// Contains runs only when HasContent accepts the message.
			if (TextUtils.HasContent(message, false) && message.Contains("Es konnte kein passendes Produkt zu diesem Angebot gefunden werden."))
			{
				return ItemError.Artikel.Allgemeines.ArticleNotFound;
			}
			return base.MapError(method, message, code, param1, param2);
		}

		/// <summary>
		/// Each get builds a new list from the keys of VersandklassenDic, so a caller that changes
		/// the list does not change the dictionary. The order follows the dictionary's key
		/// enumeration.
		/// </summary>
		public override List<string> VersandKlassen {
			get {
				List<string> values = new List<string>();
				values.AddRange(VersandklassenDic.Keys);
				return values;
			}
		}

		/// <summary>
		/// If the settings are null or Access cannot be converted to MeinPaketAccess, this returns
		/// false without any network call.
		/// </summary>
		public override bool ValidateCredentials(ShopSettings shopSettings)
		{
			if (shopSettings == null)
				return false;
			MeinPaketAccess access = shopSettings.Access.To<MeinPaketAccess>();
			if (access == null)
				return false;
			return ValidateCredentials(access.User, access.Password) ? true : false;
		}

		public override bool ValidateCredentials(object param1, object param2 = null, object param3 = null, object param4 = null)
		{
			// The dynamic casts let the HasContent overload be chosen at runtime from the actual
			// argument types. Both the user and the password must pass. param3 and param4 are
			// ignored.
			if (!TextUtils.HasContent((dynamic)param1) || !TextUtils.HasContent((dynamic)param2))
				return false;

			// This assigns the connector's access member rather than a local, so the stored
			// credentials are replaced before the check and stay replaced whether or not the check
			// succeeds.
			access = new MeinPaketAccess {
				User = param1.ToString(),
				Password = param2.ToString()
			};

			// The result starts as true and changes only in the 401/403 branch below.
			bool isSuccessfull = true;
			// Create a empty OrderRequest
			OrdersRequest request = new OrdersRequest(access);
			//Ein leeren Get Request zur bestellungen absenden, um zu sehen ob Daten geschickt werden und Antwort zurückkommt
			request.Add(true, true, DateTime.Today.AddDays(-1), DateTime.Today, "Open");
			try {
				// The response is discarded, because only a thrown exception decides the result.
				// Exceptions other than WebException are not caught here and propagate to the
				// caller.
				ExecuteSync<OrdersResponse>(request, true);
			}
			catch (System.Net.WebException ex) {
				// Direkt Response aus Exception holen und abfragen
				// ex.Response is null when no response was received at all, such as on a
				// connection failure, so that case falls through as success.
				using (System.Net.HttpWebResponse exResponse = ex.Response as System.Net.HttpWebResponse)
				if (exResponse != null && (exResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized || exResponse.StatusCode == System.Net.HttpStatusCode.Forbidden))
				{
					// Only these two status codes count as bad credentials. A 500 or 404 error
					// response still leaves the result true.
					isSuccessfull = false;
				}
			}
			return isSuccessfull;
		}

		/// <summary>
		/// The list holds a single required base field, Lagerbestand. A new list is built on each
		/// call.
		/// </summary>
		public override List<ArtikelBaseFields> AssertBase()
		{
			return new List<ArtikelBaseFields> {
				ArtikelBaseFields.Lagerbestand
			};
		}
		//der VPE Preis für Mein Paket
		public override List<ArtikelFields> AssertArtikel()
		{
			// Requires the VPE field on articles, and a new list is built on each call.
			return new List<ArtikelFields> {
				ArtikelFields.VPE
			};
		}


		/// <summary>
		/// The empty list means no category fields are required by this connector.
		/// </summary>
		public override List<KategorieFields> AssertKategorien()
		{
			return new List<KategorieFields> {
			};
		}
	}

}
