/*
 * Connects a shop to the Etsy v2 REST API, signing each request with OAuth 1 from an app key and a
 * permanent token and secret pair. The constructor clears the supported payment, currency and
 * language lists, and OnCreate loads the shop settings and the Etsy access. ValidateCredentials
 * swaps in candidate access and calls oauth/scopes through Request. It keeps the new access only
 * when that call succeeds. Request lazily builds one shared RestClient, sets its authenticator on
 * every call and hands the synchronous response to a callback.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Marketplace;
using Draderel.Utils;
using Draderel.Common.Database;
using Draderel.Common.Enums;
using Draderel.Common.Logging;
using RestSharp;
using RestSharp.Authenticators;
using System.Net;
using Newtonsoft.Json;

namespace Draderel.Marketplace.Etsy
{
    public partial class EtsyConnector : BatchMarketplaceConnector
    {
		private const string API_VERSION = "2";
		public static readonly Uri BASE_URL = new Uri(string.Format("https://openapi.etsy.com/v{0}/", API_VERSION));

		public const string APP_KEY = "YOUR_ETSY_APP_KEY";
		public const string SHARED_SECRET = "YOUR_ETSY_SHARED_SECRET";
		public static readonly string[] PERMISSIONS = { "listings_r", "listings_w", "listings_d", "shops_rw" };

		EtsyShopSettings etsyShopSettings = null;
		EtsyAccess access = null;
		RestClient restClient = null;

		public EtsyConnector(UShop shop)
            : base(shop, "Etsy")
        {
            SupportedZahlungsarten.Clear();
            SupportedWaehrungen.Clear();
            SupportedLanguages.Clear();
        }

        public override void OnCreate()
        {
            base.OnCreate();

            ShopSettings = SettingsConnector.LoadSettings(unicorn, Shop);
            etsyShopSettings = ShopSettings.To<EtsyShopSettings>();
            // Loads access from the settings only when none is set yet, so access already assigned
            // to this connector is not overwritten.
            if (access == null)
            {
                access = ShopSettings.Access.To<EtsyAccess>();
            }
        }

		public override List<Bestellung> Bestellungen
        {
            get { return getBestellungen(true); }
        }

		public override List<string> VersandKlassen
		{
			get
			{
				return new List<string>();
			}
		}

		public override bool ValidateCredentials(ShopSettings _shopSettings)
		{
			// Saved so that a rejected check or an exception puts the connector back on its
			// earlier access.
			EtsyAccess previousAccess = this.access;
			try
			{
				var access = _shopSettings?.Access.To<EtsyAccess>();
				if (access == null) return false;
				
				if (!access.PermanentToken.HasContent() || !access.PermanentSecret.HasContent()) return false;

				// Request reads this.access, so the candidate must be assigned before the call.
				this.access = access;

				bool valid = false;

				// The callback runs before Request returns, so valid is final when it is tested
				// below.
				Request("oauth/scopes", Method.GET, null, restResponse =>
				{
					if (restResponse != null && restResponse.StatusCode == HttpStatusCode.OK && restResponse.Content.HasContent())
					{
						var decoded = JsonConvert.DeserializeObject<dynamic>(restResponse.Content);
						// A decoded count of 0, or a missing body, leaves valid false.
						if (decoded != null && (decoded.count > 0))
						{
							valid = true;
						}
					}
				});

				if (!valid)
				{
					this.access = previousAccess;
				}
				return valid;
			}
			catch (Exception e)
			{
				this.access = previousAccess;
				Log.Warning(e, Shop);
			}
			return false;
		}

        public override List<ArtikelBaseFields> AssertBase()
		{
			return new List<ArtikelBaseFields>();
		}

		public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }

		/// <summary>
		/// The client is shared across calls, so its authenticator is replaced on each call. A
		/// passed authenticator lasts only until a later call without one installs OAuth again.
		/// </summary>
		public void Request(string resource, Method method, Dictionary<string, object> parameters, Action<IRestResponse> restResponse, IAuthenticator authenticator = null)
		{
			if (restClient == null)
			{
				restClient = new RestClient(BASE_URL);
			}

			if (authenticator != null)
			{
				restClient.Authenticator = authenticator;
			}
			else
			{
				if (access == null)
				{
					throw new Exception("Etsy Access is null");
				}
				restClient.Authenticator = OAuth1Authenticator.ForProtectedResource(APP_KEY, SHARED_SECRET, access.PermanentToken, access.PermanentSecret);
			}

			RestRequest restRequest = new RestRequest(resource, method);

			if (parameters != null)
			{
				foreach (var parameter in parameters)
				{
					restRequest.AddParameter(parameter.Key, parameter.Value);
				}
			}

			// The callback receives whatever Execute returns, including non-OK status codes;
			// callers check the status themselves.
			restResponse(restClient.Execute(restRequest));
		}
	}
}
