/*
 * Sends shipping requests to the shipcloud REST API and turns its answers back into LabelInfo
 * values and carrier lists. OnCreate must run first: it loads the shop settings and the API key
 * that every later request depends on. GetCarriers fetches the carrier list through RequestGet,
 * while CreateLabel and RequestPickup build the Create and Pickup objects and send them through
 * RequestPost. Results and failures are reported through the onSuccess and onError callbacks
 * rather than return values, and most exceptions are caught and passed to onError.
 * CheckCredentials reuses GetCarriers to test a key.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Exchange.Logistiker;
using Draderel.Common.Logging;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Utils;
using System.Net;
using Newtonsoft.Json.Linq;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Newtonsoft.Json;

namespace Draderel.Logistican.shipcloud
{
    /// <summary>
    /// Shipping connector for shipcloud; apiKey is static and holds the key last loaded, while
    /// requests use the key of this instance.
    /// </summary>
    public class ShipcloudConnector : LogisticanConnector
    {
        public const string APIURL = "api.shipcloud.io";
        public const string APIVERSION = "v1";
        /// <summary>
        /// Sent as the Affiliate-ID header, only on the RequestPost call made by CreateLabel.
        /// </summary>
        private const string AFFILIATEID = "<AFFILIATE_ID>";
        public static string apiKey = string.Empty;

        private ShipcloudShopSettings shipcloudSettings;
        /// <summary>
        /// The key that RequestGet and RequestPost actually send; set by OnCreate and replaced only
        /// by a successful CheckCredentials.
        /// </summary>
        private string shopApiKey = string.Empty;

        /// <summary>
        /// Registers the connector with the base class for Features.Shipment only; settings and
        /// keys are not loaded until OnCreate.
        /// </summary>
        public ShipcloudConnector(UShop shop) : base(shop, Features.Shipment)
        {
        }

        /// <summary>
        /// The order matters: shopSettings has to be loaded before it can be converted to
        /// ShipcloudShopSettings and before its access key is read.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            shopSettings = SettingsConnector.LoadSettings(unicorn, Shop);
            shipcloudSettings = shopSettings.To<ShipcloudShopSettings>();
            apiKey = shopSettings.Access.To<ShipcloudAccess>().ApiKey;
            shopApiKey = apiKey;
        }

        /// <summary>
        /// Builds a new list of eight fixed logistiker instances on each call, independent of what
        /// the API reports; GetCarriers asks the API instead.
        /// </summary>
        public override List<ILogistiker> SupportedLogistikers()
        {
            return new List<ILogistiker>
            {
                new DHL(),
                new UPS(),
                new DPD(),
                new Hermes(),
                new GLS(),
                new FedEx(),
                new DeutschePost(),
                new ILoxx()
            };
        }

        /// <summary>
        /// A non-null credentials value replaces this instance's key only when the check succeeds;
        /// otherwise the previous key is kept.
        /// </summary>
        public override bool CheckCredentials(object credentials)
        {
            // Kept so that a failed test, or one that throws, leaves the connector on the key it
            // had before.
            string previousKey = shopApiKey;
            try
            {
                if (credentials != null)
                    shopApiKey = credentials as string;

                bool success = false;
                // GetCarriers calls these callbacks before it returns, so success is set by the
                // time it is checked below, and only a non-empty carrier list counts as valid.
                GetCarriers(suc => { success = suc.Count > 0; },
                    err => { success = false; });

                if (!success)
                    shopApiKey = previousKey;
                return success;
            }
            catch
            {
                shopApiKey = previousKey;
                return false;
            }
        }

        /// <summary>
        /// Asks the API for its carriers and keeps each known logistiker that matches a returned
        /// carrier. A failed request inside RequestGet gives an empty answer, which yields no
        /// carriers or an error, so CheckCredentials treats it as a rejected key either way.
        /// </summary>
        public override void GetCarriers(Action<List<ILogistiker>> onSuccess, Action<List<ItemError>> onError)
        {
            try
            {
                var logistiker = new List<ILogistiker>();
                string answer = RequestGet("carriers", string.Empty);
                // Any answer that contains the text "error" anywhere is treated as a failure and
                // handed to onError unchanged.
                if (answer.Contains("error"))
                    onError(new ItemError(answer).ToList());
                else
                {
                    // Candidates come from every logistiker known for the shop; each API entry is
                    // compared with them in order, and the first match ends the search for that
                    // entry.
                    var allLogistiker = LogistikerUtils.GetAllLogistiker(Shop);
                    dynamic collection = JsonConvert.DeserializeObject(answer);
                    if (collection != null)
                    {
                        foreach (dynamic item in collection)
                        {
                            try
                            {
                                string name = item.name;
                                string displayName = item.display_name;
                                foreach (var candidate in allLogistiker)
                                {
                                    try
                                    {
                                        // The technical name is tried first; an exception from one
                                        // comparison is only logged, so the display name and the
                                        // remaining candidates are still tried.
                                        if (candidate.IsLogistiker(name))
                                        {
                                            logistiker.Add(candidate);
                                            break;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }

                                    // The display name is the second chance for the same
                                    // candidate, e.g. when the technical name is not recognised.
                                    try
                                    {
                                        if (candidate.IsLogistiker(displayName))
                                        {
                                            logistiker.Add(candidate);
                                            break;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        }
                    }
                    // Called even when nothing matched, so callers get an empty list rather than
                    // an error.
                    onSuccess(logistiker);
                }
            }
            catch (Exception e)
            {
                onError(new ItemError(e.ToString()).ToList());
            }
        }

        public override void RequestPickup(DateTime? day, LabelInfo labelInfo, Action<LabelInfo> onSuccess,
            Action<List<ItemError>> onError)
        {
            try
            {
                // A null day needs no pickup request, so onSuccess is called and the method
                // returns.
                if (day == null)
                {
                    onSuccess(labelInfo);
                    return;
                }

                var request = new Pickup();
                // The logistiker name is lowercased to find the Carrier member, e.g. "DHL" gives
                // dhl; a name with no Carrier member throws and ends in onError.
                request.carrier = (Carrier)Enum.Parse(typeof(Carrier), labelInfo.Logistiker.Name.ToLower());
                request.pickup_date = day ?? DateTime.Today.AddDays(1);
                request.shipments = new List<Shipment>();
                // The pickup refers to the shipment by ShopId, which CreateLabel fills from the
                // API response, so a label has to exist before a pickup can be requested.
                request.shipments.Add(new Shipment()
                {
                    id = labelInfo.ShopId
                });

                string answer = RequestPost("pickup_requests", request);
                if (answer.Contains("error"))
                {
                    Log.Warning("Error on RequestPickup for shipcloud: {0}", answer);
                    onError(new ItemError(answer).ToList());
                }
                else
                    onSuccess(labelInfo);
            }
            catch (Exception e)
            {
                Log.Warning("Error on RequestPickup for shipcloud: {0}", e.ToString());
                onError(new ItemError(e.ToString()).ToList());
            }
        }

        public override void CreateLabel(LabelInfo labelInfo, Action<LabelInfo> onSuccess,
            Action<List<ItemError>> onError)
        {
            try
            {
                // A shipping label is always requested; Express chooses one_day, otherwise
                // standard.
                var request = new Create()
                {
                    carrier = (Carrier)Enum.Parse(typeof(Carrier), labelInfo.Logistiker.Name.ToLower()),
                    create_shipping_label = true,
                    reference_number = labelInfo.ReferenzNummer,
                    service = labelInfo.Express ? Service.one_day : Service.standard
                };

                // Cash on delivery takes the amount and currency from the label and the bank
                // details from the shop settings, with the listed separator characters passed to
                // Remove for IBAN and BIC.
                if (labelInfo.IsNachnahme)
                {
                    request.additional_services = new Additional_services[]
                    {
                        new Additional_services()
                        {
                            name = "cash_on_delivery",
                            properties = new Properties()
                            {
                                amount = labelInfo.NachnahmeWert,
                                currency = WaehrungsUtil.ToIso(labelInfo.NachnahmeWaehrung),
                                bank_account_holder = shipcloudSettings.NnInhaber,
                                bank_name = shipcloudSettings.NnBank,
                                bank_account_number = shipcloudSettings.NnIban.Remove(" ", "-", "_", ":", "."),
                                bank_code = shipcloudSettings.NnBic.Remove(" ", "-", "_", ":", ".")
                            }
                        }
                    };
                }

                // Only the first parcel marked Chosen is used; without one the method reports an
                // error and sends nothing.
                Parcel selectedParcel = null;
                foreach (var par in labelInfo.Parcels)
                {
                    if (par.Chosen)
                    {
                        selectedParcel = par;
                        break;
                    }
                }

                if (selectedParcel == null)
                {
                    onError(new ItemError("Parcel must be specified").ToList());
                    return;
                }

                // Weight is divided by 1000 before sending, e.g. a Weight of 2500 becomes 2.5.
                request.package = new Package()
                {
                    height = selectedParcel.Height,
                    length = selectedParcel.Length,
                    width = selectedParcel.Width,
                    weight = Convert.ToDouble(labelInfo.Weight) / 1000
                };

                // A declared value is added only outside the playground, when Warenwert is above
                // 500 (exactly 500 is not), and only for DHL or UPS if that logistiker is listed
                // among the user-managed accounts.
                if (!shopSettings.UsePlayground && labelInfo.Warenwert > 500)
                {
                    var shipcloudShopSettings = shopSettings.To<ShipcloudShopSettings>();
                    bool add = false;
                    if (request.carrier.Equals(Carrier.dhl) && shipcloudShopSettings.LogistikerWithUserManagedAccounts.Contains("DHL"))
                        add = true;
                    if (request.carrier.Equals(Carrier.ups) && shipcloudShopSettings.LogistikerWithUserManagedAccounts.Contains("UPS"))
                        add = true;

                    if (add)
                        request.package.declared_value = new DeclaredValue()
                        {
                            amount = labelInfo.Warenwert,
                            currency = WaehrungsUtil.ToIso(labelInfo.Währung)
                        };
                }

                // The company is passed through Cut with 30 before sending; the country is sent as
                // its two-letter ISO code.
                request.to = new Address()
                {
                    city = labelInfo.Lieferanschrift.Adresse.Ort,
                    company = labelInfo.Lieferanschrift.Firma.Cut(30, Points.None, true),
                    country = labelInfo.Lieferanschrift.Adresse.Land.Iso2,
                    first_name = labelInfo.Lieferanschrift.Vorname,
                    last_name = labelInfo.Lieferanschrift.Nachname,
                    street = labelInfo.Lieferanschrift.Adresse.Straße,
                    street_no = labelInfo.Lieferanschrift.Adresse.Hausnummer,
                    zip_code = labelInfo.Lieferanschrift.Adresse.PLZ
                };

                // If the street contains "packstation" in any letter case, the address note goes
                // into care_of.
                if (labelInfo.Lieferanschrift.Adresse.Straße.ToLower().Contains("packstation"))
                    request.to.care_of = labelInfo.Lieferanschrift.Adresse.Anmerkung;

                // Only this request sends the affiliate header and asks for TLS 1.2.
                string answer = RequestPost("shipments", request, true);

                if (answer.Contains("error"))
                    onError(new ItemError(answer).ToList());
                else
                {
                    // The shipment id, the carrier tracking number and the label URL are copied
                    // back onto labelInfo before onSuccess.
                    dynamic val = JsonConvert.DeserializeObject(answer);
                    labelInfo.ShopId = val.id;
                    labelInfo.TrackingId = val.carrier_tracking_no;
                    labelInfo.LabelUrl = val.label_url;
                    onSuccess(labelInfo);
                }
            }
            catch (Exception e)
            {
                onError(new ItemError(e.ToString()).ToList());
            }
        }

        /// <summary>
        /// Posts the object as JSON to the given group, sending shopApiKey as the user name with an
        /// empty password.
        /// </summary>
        private string RequestPost(string Group, object parameter, bool sendAffiliate = false)
        {
            string path = $"https://{APIURL}/{APIVERSION}/{Group}";
            if (sendAffiliate)
            {
                Dictionary<string, string> heads = new Dictionary<string, string>();
                heads.Add("Affiliate-ID", AFFILIATEID);

                return HttpUtils.Post(path, parameter, shopApiKey, string.Empty, System.Text.Encoding.Default,
                    "application/json", heads, SecurityProtocolLevel.Tls12);
            }
            else
                return HttpUtils.Post(path, parameter, shopApiKey, string.Empty, System.Text.Encoding.Default,
                    "application/json");
        }

        /// <summary>
        /// Appends Id to the URL only when it has content; GetCarriers passes an empty Id, so it
        /// requests the plain group.
        /// </summary>
        private string RequestGet(string Group, string Id)
        {
            string url = $"https://{APIURL}/{APIVERSION}/{Group}";
            if (Id.HasContent())
                url += $"/{Id}";

            string result = string.Empty;
            // This setting applies to the whole process, so it also affects every later connection
            // made elsewhere.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;

            using (var webClient = new WebClient { Proxy = ProxyUtils.DefaultProxy })
            {
                // The API key is sent as the user name of a network credential with an empty
                // password.
                webClient.Credentials = new System.Net.NetworkCredential(shopApiKey, string.Empty);
                try
                {
                    // Download errors are logged and swallowed, so callers then receive an empty
                    // string instead of an exception.
                    result = webClient.DownloadString(url);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }

            return result;
        }
    }
}
