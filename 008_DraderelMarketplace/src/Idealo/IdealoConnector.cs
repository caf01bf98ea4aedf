/*
 * Connects one shop to the Idealo checkout API over HTTP. It fetches open orders and turns them
 * into Bestellung objects, and it pushes order confirmation, cancellation and shipping updates
 * back. OnCreate loads the shop settings and the access token. Every call then builds its request
 * through CreateRequest, which needs those settings, and passes the reply to one of the Handle
 * overloads. Those overloads turn the HTTP status and the body into success or ItemError
 * callbacks. The public Set methods collect that outcome in local flags and then call exactly one
 * of the onSuccess and onError callbacks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Marketplace.Enums;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;
using static Draderel.Utils.ApiRequest;
using static Draderel.Common.Exceptions.ItemError.Sonstiges.Authentifizierung;

namespace Draderel.Marketplace.Idealo {
    public class IdealoConnector : BatchMarketplaceConnector {
        /// <summary>
        /// When set, OnCreate switches url to the sandbox host, so requests made after OnCreate go
        /// there.
        /// </summary>
        private readonly bool DEBUG = false;
        private IdealoAccess idealoAccess;
        private IdealoShopSettings idealoShopSettings;
        private string version = "v1";
        private string url = "https://checkout-api.idealo.com";

        /// <summary>
        /// The connector advertises order handling and shipping confirmation. The base payment
        /// types are cleared so that only these four remain supported.
        /// </summary>
        public IdealoConnector(UShop shop) : base(shop, "Idealo", Features.Bestellungsabwicklung,
            Features.Versandbestätigung) {
            SupportedZahlungsarten.Clear();
            SupportedZahlungsarten.Add(Zahlungsart.Paypal);
            SupportedZahlungsarten.Add(Zahlungsart.EC);
            SupportedZahlungsarten.Add(Zahlungsart.Kreditkarte);
            SupportedZahlungsarten.Add(Zahlungsart.Vorkasse);
        }

        /// <summary>
        /// Must run before any request. CreateRequest reads idealoAccess.Token and re.JtlAccess,
        /// both loaded here from the shop settings.
        /// </summary>
        public override void OnCreate() {
            base.OnCreate();
            re = SettingsConnector.LoadSettings(unicorn, Shop, false);
            idealoShopSettings = re.To<IdealoShopSettings>();
            idealoAccess = re.Access.To<IdealoAccess>();

            if (DEBUG) url = "https://checkout-api.sandbox.idealo.com";
        }

        public override OrderBestätigung OrderBestätigungsMethode => OrderBestätigung.Immer;

        /// <summary>
        /// Returns an empty list if the request fails. The error callback does nothing, and
        /// exceptions are only logged, so callers cannot tell a failure apart from having no
        /// orders.
        /// </summary>
        public override List<Bestellung> Bestellungen {
            get {
                var bestellungen = new List<Bestellung>();

                try {
                    Handle(CreateRequest("orders")
                            .Get<List<IdealoOrder>>(),
                        error => { },
                        orders => {
                            bestellungen.AddRange(
                                orders.Select(order => order.ToBestellung(unicorn, Shop, re, idealoShopSettings)));
                        });
                } catch (Exception e) {
                    Log.Warning(e, Shop);
                }

                return bestellungen;
            }
        }

        /// <summary>
        /// Sends the Wawi order number as the merchant order number for the Idealo order given by
        /// ShopId. Success comes only from the generic Handle path, so only a 200 or 201 reply that
        /// carries an entity counts.
        /// </summary>
        public override void SetAuftragsbestätigung(BestellungsInfo info, Action<Bestellung> onSuccess,
            Action<List<ItemError>> onError) {
            bool success = false;
            List<ItemError> ie = null;

            try {
                var response = CreateRequest($"order/{info.Bestellung.ShopId}")
                    .Put(new IdealoOrder {
                        MerchantOrderNo = info.Bestellung.WawiAuftragsNummer.Cut(127)
                    });

                if (response != null)
                    Handle(response, error => {
                            ie = error;
                            success = false;
                        },
                        suc => { success = true; });
            } catch (Exception e) {
                Log.Warning(e, Shop);
            }

            if (success) {
                onSuccess(info.Bestellung);
                return;
            }

            // Errors returned by the API are passed on as they are. Only when none were collected,
            // for example after an exception or a null response, is the generic message used.
            onError(ie != null && ie.Count > 0 ? ie : new ItemError("Could not set order confirmation").ToList());
        }

        /// <summary>
        /// Sends a revocation with the fixed reason MERCHANT_DECLINE. On success the callback
        /// receives an empty string, not an ID.
        /// </summary>
        public override void SetStorno(Storno storno, Action<string> onSuccess, Action<List<ItemError>> onError) {
            bool success = false;
            List<ItemError> ie = null;

            try {
                var response = CreateRequest(
                        $"order/{storno.Bestellung.ShopId}/revocation")
                    .Put(new IdealoOrder {
                        Reason = "MERCHANT_DECLINE"
                    });

                if (response != null)
                    Handle(response, error => {
                            ie = error;
                            success = false;
                        },
                        suc => { success = true; });
            } catch (Exception e) {
                Log.Warning(e, Shop);
            }

            if (success) {
                onSuccess(string.Empty);
                return;
            }

            onError(ie != null && ie.Count > 0 ? ie : new ItemError("Could not set order cancellation").ToList());
        }

        /// <summary>
        /// Maps known carriers to the carrier names used in the fulfillment request. Carriers
        /// missing from this table fall back to the raw Versanddienstleister text.
        /// </summary>
        private static readonly Dictionary<VersandDienstleister, string> allowedLogistiker =
            new Dictionary<VersandDienstleister, string> {
                {VersandDienstleister.Dp, "Deutsche Post"},
                {VersandDienstleister.Dpd, "DPD"},
                {VersandDienstleister.Hermes, "Hermes"},
                {VersandDienstleister.Fedex, "FedEx"},
                {VersandDienstleister.Dhl, "DHL"},
                {VersandDienstleister.Ups, "UPS"},
                {VersandDienstleister.Gls, "GLS"},
                {VersandDienstleister.Iloxx, "iloxx"},
                {VersandDienstleister.Go, "GO!"},
                {VersandDienstleister.NoxxsLogistics, "Noxxs Logistic"},
                {VersandDienstleister.Midway, "Midway"},
                {VersandDienstleister.Tomba, "TOMBA"},
                {VersandDienstleister.DerCourier, "Der Courier"}
            };

        /// <summary>
        /// Reports shipment using only the first VersandInfo of the first delivery note. If either
        /// list is empty, no request is sent, success stays false and onError gets "Could not set
        /// shipping state".
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess,
            Action<List<ItemError>> onError) {
            bool success = false;
            List<ItemError> ie = null;

            try {
                if (info.LieferscheinVersandInfos.Count > 0 && info.LieferscheinVersandInfos[0].VersandInfos.Count > 0) {
                    var read = info.LieferscheinVersandInfos[0].VersandInfos[0];

                    try {
                        ApiResponse<string> r = null;

                        // With a tracking number, the carrier is resolved through
                        // allowedLogistiker. For example, Dhl becomes "DHL", while an unmapped
                        // carrier sends its own name. Without a tracking number, an empty
                        // fulfillment body is sent.
                        if (read.TrackingNummer.HasContent()) {
                            var dl = read.TryMapVersandDienstleister();
                            r = CreateRequest(
                                    $"order/{info.Bestellung.ShopId}/fulfillment")
                                .Put(!allowedLogistiker.ContainsKey(dl)
                                    ? new IdealoOrder {
                                        TrackingNumber = read.TrackingNummer.Cut(127),
                                        Carrier = read.Versanddienstleister.Cut(127)
                                    }
                                    : new IdealoOrder {
                                        TrackingNumber = read.TrackingNummer.Cut(127),
                                        Carrier = allowedLogistiker[dl].Cut(127)
                                    });
                        } else
                            r = CreateRequest($"order/{info.Bestellung.ShopId}/fulfillment")
                                .Put(new IdealoOrder());

                        if (r != null)
                            Handle(r, error => {
                                    ie = error;
                                    success = false;
                                },
                                suc => { success = true; });
                    } catch (Exception e) {
                        Log.Warning(e, Shop);
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, Shop);
            }

            if (success) {
                onSuccess(null);
                return;
            }

            onError(ie != null && ie.Count > 0 ? ie : new ItemError("Could not set shipping state").ToList());
        }

        public override List<string> VersandKlassen => new List<string>();

        /// <summary>
        /// Replaces the stored idealoAccess with the one from the given settings, then probes the
        /// orders endpoint. It returns false only when the reply maps to TokenInvalid. Other HTTP
        /// errors and exceptions still yield true.
        /// </summary>
        public override bool ValidateCredentials(ShopSettings shopSettings) {
            var success = true;

            try {
                idealoAccess = shopSettings.Access.To<IdealoAccess>();

                Handle(CreateRequest("orders")
                        .Get<IdealoOrder>(),
                    error => {
                        if (error.Any(er => er.Code == TokenInvalid.Code)) success = false;
                    },
                    orders => { });
            } catch (Exception e) {
                // ignored
            }

            return success;
        }

        /// <summary>
        /// Uses param1 as the token, creating an access object if none is loaded yet. Otherwise it
        /// follows the same probe and result rule as the overload above.
        /// </summary>
        public override bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null,
            dynamic param4 = null) {
            var success = true;

            try {
                if (idealoAccess == null) idealoAccess = new IdealoAccess();
                idealoAccess.Token = param1.ToString();

                Handle(CreateRequest("orders")
                        .Get<IdealoOrder>(),
                    error => {
                        if (error.Any(er => er.Code == TokenInvalid.Code)) success = false;
                    },
                    orders => { });
            } catch (Exception e) {
                // ignored
            }

            return success;
        }

        public override List<ArtikelBaseFields> AssertBase() {
            return new List<ArtikelBaseFields>();
        }

        public override List<ArtikelFields> AssertArtikel() {
            return new List<ArtikelFields>();
        }

        public override List<Common.Enums.KategorieFields> AssertKategorien() {
            return new List<Common.Enums.KategorieFields>();
        }

        /// <summary>
        /// The parameters dictionary is added as HTTP headers, not as query parameters. The token
        /// travels in the "key" query parameter, trimmed of surrounding whitespace.
        /// </summary>
        private ApiRequest CreateRequest(string endpoint, Dictionary<string, object> parameters = null) {
            var request = new ApiRequest($"{url}/{version}/{endpoint}", "application/x-www-form-urlencoded");
            request.WithContentType("application/json");
            request.WithQueryParameter("key", idealoAccess.Token.Trim());

            if (parameters != null) {
                foreach (var param in parameters) {
                    request.WithHeader(param.Key, param.Value);
                }
            }

            //ShopSystemInfo
            request.WithHeader("ERP-Shop-System", "JTL-Wawi");

            // The Wawi version lookup sits inside the try, including the evaluation of
            // re.JtlAccess. A missing database or settings object is therefore only logged, and
            // the request is still returned without the version header.
            try {
                DatabaseConnector.DoWith(wawi => {
                    var version = TVersion.GetVersion(wawi, Shop);
                    if (version != null && version > new Version(1, 0, 0, 0))
                        request.WithHeader("ERP-Shop-System-Version", version.ToString());
                }, re.JtlAccess);
            } catch (Exception e) {
                Log.Warning(e, Shop);
            }

            //Integration-Partner
            request.WithHeader("Integration-Partner", "unicorn");

            //Interface-Version
            request.WithHeader("Interface-Version", VersionUtils.Standardversion);

            return request;
        }

        /// <summary>
        /// This chain of overloads fills in no-op callbacks and a handle function that never
        /// swallows an error, ending in the full non-generic Handle.
        /// </summary>
        private static bool Handle(ApiResponse response) {
            return Handle(response, errors => { });
        }

        private static bool Handle(ApiResponse response, Action<List<ItemError>> onError) {
            return Handle(response, onError, () => { });
        }

        private static bool Handle(ApiResponse response, Action<List<ItemError>> onError, Action success) {
            return Handle(response, onError, success, e => false);
        }

        /// <summary>
        /// In this path 200, 201 and 204 count as success. For any other status, the handle
        /// function may return true to swallow the error, in which case the method returns true
        /// without calling onError.
        /// </summary>
        private static bool Handle(ApiResponse response, Action<List<ItemError>> onError,
            Action success, Func<ItemError, bool> handle) {
            if (response.StatusCode == (int)HttpStatusCode.OK ||
                response.StatusCode == (int)HttpStatusCode.Created ||
                response.StatusCode == (int)HttpStatusCode.NoContent) {
                success();
            }
            else {
                // The message is the Message field of the JSON body, lowercased. If that fails,
                // the HTTP status message is used, and "Unknown" if there is none.
                var msg = response.Body.TryMap(Unwrap)
                    .TryMap(b => b.ToLower())
                    .GetOrDefault(response.StatusMessage.GetOrDefault("Unknown"));

                // Any message containing "unauthorized" is reported as the shared TokenInvalid
                // error instead of a status-specific one. ValidateCredentials relies on that code.
                var e = msg.ToLower().Contains("unauthorized")
                    ? TokenInvalid
                    : new ItemError(response.StatusCode, msg);

                if (!handle(e)) {
                    onError(e.ToList());
                    return false;
                }
            }

            return true;
        }

        private static void Handle<T>(ApiResponse<T> response, Action<List<ItemError>> onError, Action<T> success) {
            Handle(response, onError, success, e => false);
        }

        /// <summary>
        /// Unlike the non-generic path, 204 is not a success here. A 200 or 201 without a parsed
        /// entity calls onError with "No entity" instead of success, and still returns true.
        /// </summary>
        private static bool Handle<T>(ApiResponse<T> response, Action<List<ItemError>> onError,
            Action<T> success, Func<ItemError, bool> handle) {
            if (response.StatusCode == (int)HttpStatusCode.OK ||
                response.StatusCode == (int)HttpStatusCode.Created) {
                response.Entity.Apply(success)
                    .Handle(() => { onError(new ItemError(response.StatusCode, "No entity").ToList()); });
            }
            else {
                var msg = response.Body.TryMap(Unwrap)
                    .TryMap(b => b.ToLower())
                    .GetOrDefault(response.StatusMessage.GetOrDefault("Unknown"));

                var e = msg.ToLower().Contains("unauthorized")
                    ? TokenInvalid
                    : new ItemError(response.StatusCode, msg);

                if (!handle(e)) {
                    onError(e.ToList());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the body as a Hitmeister MessageWrapper. A body that is not in that shape fails
        /// here, and the caller's TryMap then falls back to the status message.
        /// </summary>
        private static string Unwrap(string json) {
            return JsonConvert.DeserializeObject<Hitmeister.Exchange.MessageWrapper>(json).Message;
        }
    }
}
