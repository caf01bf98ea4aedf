/*
 * Connects one shop to the Cdiscount marketplace. It keeps an API token fresh, turns article lists
 * into product, offer and stock/price uploads, and reads, confirms, ships and cancels orders. Most
 * entry points start with CheckApiToken, which reuses the stored token or fetches a new one.
 * StandardHeaderMessage then puts that token into the header of every SOAP call made through the
 * shared _client. Article uploads check per article whether the product and offer exist, write a
 * state flag to the shop database and batch the rest into packages. Outcomes go back through each
 * ResultTask's callbacks. OnCreate must run first, because it loads re and _cdiscountAccess, which
 * nearly every other member reads.
 */
using AutoMapper;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Marketplace.Cdiscount;
using Draderel.Marketplace.Enums;

namespace Draderel.Marketplace.CDiscount
{
    /// <summary>
    /// Batch connector whose article and order methods forward the real marketplace work to the
    /// CdiscountOffers, CdiscountProducts, CdiscountUpload and CdiscountOrders helpers, passing
    /// them the shared client and a fresh header.
    /// </summary>
    public class CdiscountConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Holds the user, password, cached access token and expiry taken from the loaded settings;
        /// CheckApiToken and CreateNewToken write the token and expiry into it.
        /// </summary>
        private CDiscountAccess _cdiscountAccess;

        #region private fields

        /// <summary>
        /// The token placed into every SOAP header through ApiToken; it starts out empty and is set
        /// only by CheckApiToken or CreateNewToken, so a header built before either has run carries
        /// no usable token.
        /// </summary>
        private string _apiToken = "";
        /// <summary>
        /// One SOAP client instance shared by every call this connector makes, including those made
        /// inside the helper classes it is passed to.
        /// </summary>
        private readonly CDiscountAPI.MarketplaceAPIServiceClient _client = new CDiscountAPI.MarketplaceAPIServiceClient();
        private CultureInfo _oldCulture;

        #endregion

        /// <summary>
        /// Only passes the marketplace name and feature flags to the base; settings, credentials
        /// and supported options are set up later in OnCreate.
        /// </summary>
        public CdiscountConnector(UShop shop) : base(shop, "Cdiscount", Features.IsDemo, Features.UnlimitedRequests)
        {
        }

        public override OrderBestätigung OrderBestätigungsMethode => OrderBestätigung.Immer;

        /// <summary>
        /// Must run before any upload or order call, because CheckApiToken and
        /// StandardHeaderMessage dereference _cdiscountAccess, which is only assigned here.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // The settings object re is kept in a field because CheckApiToken and PurgeArtikel
            // save it again after changing the token expiry or purge time.
            re = SettingsConnector.LoadSettings(this.unicorn, this.Shop, false);
            _cdiscountAccess = re.Access.To<CDiscountAccess>();
            #region Basisdaten
            // Both lists are cleared first so only the values added here remain, whatever the base
            // class put there: French and English as languages, invoice as the sole payment
            // method.
            this.SupportedLanguages.Clear();
            this.SupportedLanguages.Add(Sprache.Franzoesisch);
            this.SupportedLanguages.Add(Sprache.Englisch);

            this.SupportedZahlungsarten.Clear();
            this.SupportedZahlungsarten.Add(Zahlungsart.Rechnung);
            #endregion
        }

        #region Artikel
        /// <summary>
        /// On a token failure it only logs and returns, so LastPurged keeps its old value and the
        /// purge counts as not done.
        /// </summary>
        public override void PurgeArtikel()
        {
            var error = CheckApiToken();

            if (error != null)
            {
                Log.Warning(error.Message);
                return;
            }

            CdiscountOffers.PurgeShop(unicorn, _client, StandardHeaderMessage, licenceKey, Shop);

            // The purge time is saved under the "marketplaceConnector" key, while CheckApiToken
            // saves the same settings object under "CdiscountConnector".
            re.LastPurged = DateTime.Now;
            SettingsConnector.SaveSettings(this.unicorn, "marketplaceConnector", this.Shop, re, false);

        }

        /// <summary>
        /// Vako articles are dropped from the caller's own list. Those removed entries get no
        /// callback from this connector, and the rest go through the AddSet decision logic.
        /// </summary>
        public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {
            // remove all entries with VakoArtikel because a new list is sent one step later
            foreach (ResultTask<Artikel> result in artikelList.ToList())
            {
                // Iterating over a ToList copy lets Remove change the original list without
                // invalidating the enumerator.
                if (result.Item is VakoArtikel)
                {
                    artikelList.Remove(result);
                }
            }

            this.UploadCreationRequest(artikelList, CdiscountOffers.OfferCreationModeEnum.AddSet);
        }

        public override void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
            // do nothing here, because vakos needs same packages like other artikels
            // and are sent by function void addArtikel
        }

        /// <summary>
        /// Unlike AddArtikel, this does not filter out VakoArtikel items; UploadCreationRequest
        /// then skips only articles whose database flags include PurgeShop or Vako.
        /// </summary>
        public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
            this.UploadCreationRequest(artikelList, CdiscountOffers.OfferCreationModeEnum.AddSet);
        }

        public override void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
            // do nothing here, because vakos needs same packages like other artikels
            // and are sent by function void addArtikel
        }
        /// <summary>
        /// The list overload sends a stock-and-price zip package, while the single-article overload
        /// further down goes through UploadCreationRequest in StockAndPrice mode with its
        /// per-article existence checks.
        /// </summary>
        public override void SetArtikelQuick(List<ResultTask<Artikel>> artikelList)
        {
            this.UpdateStockAndPrice(artikelList);
        }
        /// <summary>
        /// Maps each article, builds one Offer element per article, then creates the upload
        /// directories and sends everything as one zip package. Only a token failure triggers
        /// callbacks in this method itself; the package helper receives the list and the callbacks
        /// with it.
        /// </summary>
        private void UpdateStockAndPrice(List<ResultTask<Artikel>> artikelList)
        {
            var error = CheckApiToken();
            if (error != null)
            {
                foreach (ResultTask<Artikel> artikel in artikelList)
                {
                    artikel.OnError(error.ToList());
                }

                return;
            }

            List<XElement> xElements = new List<XElement>();

            foreach (ResultTask<Artikel> result in artikelList)
            {
                var artikel = AutoMapArtikelToCDiscountArtikel(result.Item);

                // The element order matches artikelList, since both loops walk the same list in
                // the same order.
                xElements.Add(CreateXElementsStockAndPriceFromArtikel(artikel));
            }

            if (CdiscountUpload.CreateUploadDirectories(CdiscountUpload.PackageTypeEnum.StockAndPrice))
            {
                if (CdiscountUpload.CreateAndUploadZipPackage(unicorn, _client, StandardHeaderMessage, artikelList, licenceKey, Shop, xElements, CdiscountUpload.PackageTypeEnum.StockAndPrice))
                {
                    List<string> sellerProductIds = new List<string>();
                    foreach (ResultTask<Artikel> result in artikelList)
                    {
                        // Seller product ids are the WawiId values, the same value written into
                        // the SellerProductId attribute of each Offer element.
                        sellerProductIds.Add(result.Item.WawiId.ToString());
                    }
                    // Runs only when directory creation and the package upload both reported
                    // success.
                    CdiscountOffers.OffersAreActive(_client, StandardHeaderMessage, sellerProductIds, CdiscountOffers.OfferCreationModeEnum.StockAndPrice);
                }
            }

        }
        /// <summary>
        /// Wraps the single article in a one-element list so deletion follows the same flag and
        /// existence logic as uploads, in Delete mode.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            List<ResultTask<Artikel>> artikelList = new List<ResultTask<Artikel>>();
            artikelList.Add(new ResultTask<Artikel>(artikel, onSuccess, onError));
            UploadCreationRequest(artikelList, CdiscountOffers.OfferCreationModeEnum.Delete);
        }

        /// <summary>
        /// Single-article variant that goes through the existence checks and state flags in
        /// StockAndPrice mode instead of the zip package used by the list overload.
        /// </summary>
        public override void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            List<ResultTask<Artikel>> artikelList = new List<ResultTask<Artikel>>();
            artikelList.Add(new ResultTask<Artikel>(artikel, onSuccess, onError));
            UploadCreationRequest(artikelList, CdiscountOffers.OfferCreationModeEnum.StockAndPrice);
        }

        /// <summary>
        /// Returns null when a usable token is in _apiToken, otherwise the ItemError callers pass
        /// to their error callbacks. A stored token whose expiry lies in the past, or an empty
        /// stored token, triggers a new fetch. For example, with an expiry stored as 10:00 and a
        /// call at 10:01, a new token is fetched, the expiry becomes 16:01 and the settings are
        /// saved.
        /// </summary>
        private ItemError CheckApiToken()
        {
            try
            {
                if (_cdiscountAccess.ExpiryDate <= DateTime.Now || String.IsNullOrEmpty(_cdiscountAccess.AccessToken)) // when no access code is saved or it is expired
                {
                    // CreateNewToken also sets _apiToken and the stored AccessToken, so only the
                    // expiry is left to write here.
                    var ret = CreateNewToken();

                    if (ret != null)
                    {
                        return ret;
                    }

                    // The expiry is counted from this check, not from any time reported with the
                    // token: a token fetched at 09:00 is reused until 15:00.
                    DateTime expiryDate = DateTime.Now.AddHours(6); // tokens expire after 6 hours
                    _cdiscountAccess.ExpiryDate = expiryDate;

                    ExceptionUtils.DoCatched(() =>
                    {
                        // Saving the settings runs inside ExceptionUtils.DoCatched, separate from
                        // the token fetch that has already succeeded.
                        SettingsConnector.SaveSettings(this.unicorn, "CdiscountConnector", this.Shop, re, true);
                    });
                }
                else
                {
                    //not new connection, take token from DB
                    _apiToken = _cdiscountAccess.AccessToken;
                }
            }
            catch (Exception e)
            {
                // Any exception during the check, for example when OnCreate has not yet set
                // _cdiscountAccess, is logged and reported as an unknown error.
                Log.Warning(e);
                return ItemError.Sonstiges.Unknown;
            }

            return null;
        }

        /// <summary>
        /// The price is written with a dot, like the discount and shipping helpers; the other
        /// values use the current culture.
        /// </summary>
        private XElement CreateXElementsStockAndPriceFromArtikel(CdiscountArtikel artikel)
        {
            return new XElement("Offer",
                new XAttribute("SellerProductId", String.Format("{0}",artikel.WawiId)),
                new XAttribute("ProductEan", String.Format("{0}", artikel.Ean)),
                new XAttribute("Price", String.Format(CultureInfo.InvariantCulture, "{0}", artikel.Preis)),
                new XAttribute("Stock", String.Format("{0}", artikel.Lagerbestand))
                );
        }
        #endregion

        #region Package Information



        /// <summary>
        /// Requests a token with HTTP Basic authentication and returns null on success. Explicit
        /// arguments replace the stored user and password field by field, so a call with a user but
        /// a null password still uses the stored password. A successful fetch replaces the
        /// connector's current token even when called only to validate other credentials.
        /// </summary>
        private ItemError CreateNewToken(string userName = null, string password = null)
        {
            // build authorization header
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", userName ?? _cdiscountAccess.User, password ?? _cdiscountAccess.Password)));

            try
            {
                Stream tokenResult;
                // request token from cdiscount
                using (HttpClient newConnection = new HttpClient())
                {
                    // The Basic header is set on this short-lived HttpClient only, and the request
                    // blocks on .Result until the response body stream is available.
                    newConnection.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encoded);
                    // get response from cdiscount
                    tokenResult = newConnection.GetAsync(GetTokenUri).Result.Content.ReadAsStreamAsync().Result;
                }
                // read data from stream response and deserializes it to token, which is returned
                if (tokenResult != null)
                {
                    // The body is read as a data-contract serialized string; a body in any other
                    // form makes ReadObject throw, which the general catch below turns into
                    // TokenInvalid.
                    DataContractSerializer ser = new DataContractSerializer(typeof(string));
                    _apiToken = (string)ser.ReadObject(tokenResult);

                    // The cached token in the access settings is updated too, so the next
                    // CheckApiToken can reuse it until the expiry it sets.
                    if (_cdiscountAccess != null)
                    {
                        _cdiscountAccess.AccessToken = _apiToken;
                    }

                }
            }
            catch (WebException webException)
            {
                // Only request and gateway timeouts are mapped to an API communication error here.
                Log.Warning(webException);
                using (var response = webException.Response as HttpWebResponse)
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.RequestTimeout || response.StatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        return ItemError.Sonstiges.Kommunikation.ApiInternalError;
                    }
                }

            }
            catch (Exception e)
            {
                // Every other failure, including an AggregateException from the blocking .Result
                // calls or a failed deserialization, is reported as an invalid token.
                Log.Warning(e);
                return ItemError.Sonstiges.Authentifizierung.TokenInvalid;
            }

            return null;
        }
        /// <summary>
        /// Decides per article whether to create a product, create or update an offer, or only
        /// report a state. Articles flagged PurgeShop or Vako are skipped without any callback.
        /// Every other article gets exactly one OnSuccess or OnError per call. Any exception is
        /// only logged, so callbacks not yet invoked stay unanswered.
        /// </summary>
        private void UploadCreationRequest(IEnumerable<ResultTask<Artikel>> artikelList, CdiscountOffers.OfferCreationModeEnum offerCreationMode)
        {
            try
            {
                // On a token failure every article in the list gets OnError, including those that
                // the flag check below would otherwise skip.
                var error = CheckApiToken();
                
                if (error != null)
                {
                    foreach (ResultTask<Artikel> artikel in artikelList)
                    {
                        artikel.OnError(error.ToList());
                    }

                    return;
                }

                // Articles are sorted into two batches: new products, sent as one product package,
                // and existing products, sent as one offer package in the current mode.
                List<ResultTask<Artikel>> productCreationList = new List<ResultTask<Artikel>>();
                List<ResultTask<Artikel>> offerCreationList = new List<ResultTask<Artikel>>();

                foreach (ResultTask<Artikel> artikel in artikelList)
                {
                    // Each article that passes the flag check costs up to two remote lookups
                    // before any batching: ProductExists, and OfferExists only when the product is
                    // found.
                    if (!UArtikel.HasFlag(unicorn, Shop, artikel.Item, ArtikelFlag.PurgeShop) && !UArtikel.HasFlag(unicorn, Shop, artikel.Item, ArtikelFlag.Vako))
                    {
                        bool productExists = CdiscountProducts.ProductExists(_client, StandardHeaderMessage, artikel.Item);
                        bool offerExists = false;
                        if (productExists)
                        {
                            offerExists = CdiscountOffers.OfferExists(_client, StandardHeaderMessage, artikel.Item);
                        }
                        // To avoid double usage of same EAN in a vako entry
                        long parentWawiId = 0, eanWawiId = 0;
                        // A parentWawiId option that is present and parses to a value above zero
                        // marks the article as part of a Vako; a non-numeric option leaves it at 0
                        // because TryParse sets the out value to 0 on failure.
                        if (!String.IsNullOrEmpty(UArtikel.GetOption(unicorn, Shop, artikel.Item, UArtikel.OptionNumber.parentWawiId)))
                        {
                            long.TryParse(UArtikel.GetOption(unicorn, Shop, artikel.Item, UArtikel.OptionNumber.parentWawiId), out parentWawiId);
                        }
                        if (parentWawiId > 0 && !String.IsNullOrEmpty(UArtikel.GetOption(unicorn, Shop, artikel.Item, UArtikel.OptionNumber.eanWawiId)))
                        {
                            long.TryParse(UArtikel.GetOption(unicorn, Shop, artikel.Item, UArtikel.OptionNumber.eanWawiId), out eanWawiId);
                        }

                        // State table: product and offer present with a parent gives Vako; both
                        // present without a parent gives Temporarily; otherwise a parent gives
                        // MatchingProductAndVako. Everything else stays null and is queued for
                        // product creation. Example: product found, offer missing, parent 0, so
                        // the state is null and the article joins productCreationList.
                        ArtikelFlag? state = null;
                        if (productExists && offerExists)
                        {
                            if (parentWawiId > 0) // Item is a Vako 
                            {
                                state = ArtikelFlag.Vako;
                            }
                            else
                            {
                                state = ArtikelFlag.Temporarily;
                            }
                        }
                        else if (parentWawiId > 0) // Item is a Vako which has not been created yet
                        {
                            state = ArtikelFlag.MatchingProductAndVako;
                        }

                        if (state != null)
                        {
                            // The state is written to the database before acting on it, so the
                            // next run sees the flag even if the rest of this call throws.
                            UArtikel.OverwriteFlags(unicorn, Shop, artikel.Item, state.Value);
                        }

                        if (state == null)
                        {
                            productCreationList.Add(artikel);
                        }
                        else if (state == ArtikelFlag.MatchingProductAndVako)
                        {
                            // A Vako article whose product and offer are not both present yet:
                            // stock updates fail with ArticleNotFound, while AddSet waits or gives
                            // up.
                            switch (offerCreationMode)
                            {
                                case CdiscountOffers.OfferCreationModeEnum.StockAndPrice:
                                    artikel.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                    break;
                                case CdiscountOffers.OfferCreationModeEnum.Delete:
                                    artikel.OnSuccess(artikel.Item.WawiId.ToString());
                                    break;
                                case CdiscountOffers.OfferCreationModeEnum.AddSet:
                                    // Product is created, but sometime needs a few times refresh before the activation starts
                                    // after product creation.
                                    if (UArtikel.GetErrorCount(unicorn, Shop, artikel.Item) > 5)
                                    {
                                        // Reached once the error count exceeds five, that is from
                                        // the sixth recorded error on. It logs the creation
                                        // status, sets PurgeShop with a time twelve hours ahead
                                        // and reports ProductActivationError.
                                        CdiscountProducts.LogProductCreationStatus(_client, StandardHeaderMessage, parentWawiId, artikel.Item);
                                        UArtikel.OverwriteFlags(unicorn, Shop, artikel.Item, ArtikelFlag.PurgeShop, DateTime.Now + TimeSpan.FromHours(12));
                                        artikel.OnError(new List<ItemError> { ItemError.Sonstiges.ProductActivationError });
                                    }
                                    else
                                    {
                                        // Product is created, but the activation did not start after product creation.
                                        // Waiting 10 minutes before next attempt to send a request.
                                        SuppressArtikel(unicorn, Shop, artikel.Item, ArtikelFlag.Temporarily, TimeSpan.FromMinutes(10));
                                        // Otherwise the article is flagged Temporarily with a time
                                        // ten minutes ahead and reported as not yet activated.
                                        artikel.OnError(new List<ItemError> { ItemError.Sonstiges.ProductNotActivatedYet });
                                    }
                                    break;
                            }
                        }
                        else if (state == ArtikelFlag.Temporarily)
                        {
                            // Product and offer both present and not a Vako: AddSet and
                            // StockAndPrice both go into the offer package.
                            switch (offerCreationMode)
                            {
                                case CdiscountOffers.OfferCreationModeEnum.StockAndPrice:
                                    offerCreationList.Add(artikel);
                                    break;
                                case CdiscountOffers.OfferCreationModeEnum.Delete:
                                    artikel.OnSuccess(artikel.Item.WawiId.ToString());
                                    break;
                                //offers need some refreshes before activation starts, returning error "has not been activated"
                                case CdiscountOffers.OfferCreationModeEnum.AddSet:
                                    offerCreationList.Add(artikel);
                                    break;
                            }
                        }
                        else if (state == ArtikelFlag.MatchingVakos)
                        {
                            switch (offerCreationMode)
                            {
                                case CdiscountOffers.OfferCreationModeEnum.StockAndPrice:
                                    artikel.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                                    break;
                                case CdiscountOffers.OfferCreationModeEnum.Delete:
                                    artikel.OnSuccess(artikel.Item.WawiId.ToString());
                                    break;
                                case CdiscountOffers.OfferCreationModeEnum.AddSet:
                                    offerCreationList.Add(artikel);
                                    break;
                            }
                        }
                        else if (state == ArtikelFlag.Vako)
                        {
                            // A Vako article whose product and offer both exist is not uploaded
                            // again. It is flagged MatchingVakos for five minutes and reported as
                            // an offer that is not yet active.
                            SuppressArtikel(unicorn, Shop, artikel.Item, ArtikelFlag.MatchingVakos, TimeSpan.FromMinutes(5));
                            artikel.OnError(ItemError.Sonstiges.OfferNotActivatedYet.ToList());
                        }
                    }
                }
                //Send product creation requests
                if (productCreationList.Count > 0)
                {
                    // All new products go out in one package. When it is accepted, each article is
                    // flagged Temporarily for ten minutes and reported as ProductNotActivatedYet,
                    // so success can come only from a later run once the product and offer checks
                    // pass.
                    if (CdiscountProducts.SendProductCreationRequest(unicorn, _client, StandardHeaderMessage, productCreationList, licenceKey, Shop))
                    {
                        foreach (var result in productCreationList)
                        {
                            SuppressArtikel(unicorn, Shop, result.Item, ArtikelFlag.Temporarily, TimeSpan.FromMinutes(10));
                            result.OnError(ItemError.Sonstiges.ProductNotActivatedYet.ToList());
                        }
                    }
                    else
                    {
                        // When the package is rejected every article gets ProductCreationError and
                        // no flag is changed here.
                        foreach (var result in productCreationList)
                        {
                            result.OnError(ItemError.Sonstiges.ProductCreationError.ToList());
                        }
                    }
                }
                // offerCreationList holds AddSet items, and StockAndPrice items whose offer
                // exists; deletes answer directly in the switch blocks above.
                if (offerCreationList.Count > 0)
                {
                    //handles both creation and delete of offers depending on the "mode" flag
                    if (CdiscountOffers.SendOfferCreationRequest(unicorn, _client, StandardHeaderMessage, licenceKey, Shop, offerCreationList, offerCreationMode))
                    {
                        // Each article in an accepted offer package is checked on its own: the
                        // package id stored for it, the transmission status of that package, then
                        // a fresh OfferExists lookup.
                        foreach (var result in offerCreationList)
                        {
                            var packageId = CdiscountOffers.GetOffersPackageId(unicorn, Shop, result.Item);

                            if (CdiscountOffers.CheckOfferTransmissionStatus(_client, StandardHeaderMessage, packageId))
                            {
                                bool productHasOffers = CdiscountOffers.OfferExists(_client, StandardHeaderMessage, result.Item);

                                // Success requires the offer to be absent after a delete, or
                                // present after AddSet or StockAndPrice. productHasOffers is true
                                // when the offer is present.
                                if ((!productHasOffers && offerCreationMode == CdiscountOffers.OfferCreationModeEnum.Delete)
                                    || (productHasOffers && (offerCreationMode == CdiscountOffers.OfferCreationModeEnum.AddSet || offerCreationMode == CdiscountOffers.OfferCreationModeEnum.StockAndPrice)))
                                {
                                    // The success callback receives the WawiId as a string, the
                                    // same value used as SellerProductId.
                                    result.OnSuccess(result.Item.WawiId.ToString());
                                }
                                else
                                {
                                    //waiting 5 minutes before next offer is sent and checked
                                    if (offerCreationMode == CdiscountOffers.OfferCreationModeEnum.AddSet || offerCreationMode == CdiscountOffers.OfferCreationModeEnum.StockAndPrice)
                                    {
                                        if (!productHasOffers)
                                        {
                                            // The offer is still missing after an AddSet or
                                            // StockAndPrice upload, so the article is flagged Vako
                                            // for five minutes and reported as not yet active.
                                            SuppressArtikel(unicorn, Shop, result.Item, ArtikelFlag.Vako, TimeSpan.FromMinutes(5));
                                            result.OnError(ItemError.Sonstiges.OfferNotActivatedYet.ToList());
                                        }

                                    }
                                    else if (productHasOffers && offerCreationMode == CdiscountOffers.OfferCreationModeEnum.Delete)
                                    {
                                        // A delete package went through but the offer is still
                                        // listed, so the article is flagged Vako for five minutes
                                        // and waits for the deletion.
                                        SuppressArtikel(unicorn, Shop, result.Item, ArtikelFlag.Vako, TimeSpan.FromMinutes(5));
                                        result.OnError(ItemError.Sonstiges.WaitingForOfferDeletion.ToList());
                                    }
                                }
                            }
                            else
                            {
                                // While the package transmission is not reported as done, the
                                // article is flagged Vako for five minutes and reported as not yet
                                // active.
                                SuppressArtikel(unicorn, Shop, result.Item, ArtikelFlag.Vako, TimeSpan.FromMinutes(5));
                                result.OnError(ItemError.Sonstiges.OfferNotActivatedYet.ToList());
                            }
                        }
                    }
                    else
                    {
                        foreach (var result in offerCreationList)
                        {
                            // A rejected offer package fails every article in it with
                            // OfferCreationError, without changing any flag.
                            result.OnError(new List<ItemError> { ItemError.Sonstiges.OfferCreationError });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        private void UploadVakoCreationRequest(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList, bool isActive)
        {
        }
        /// <summary>
        /// Weight is added only for ArtikelGewicht of zero or more: -1 leaves the attribute out,
        /// while 0 writes Weight="0". The other attributes are always present.
        /// </summary>
        private XElement CreateXElementsProductFromArtikel(CdiscountArtikel item)
        {
            List<XAttribute> optionalAttributes = new List<XAttribute>();

            if (item.ArtikelGewicht >= 0)
            {
                optionalAttributes.Add(new XAttribute("Weight", String.Format("{0}", item.ArtikelGewicht)));
            }

            return new XElement("Product", new List<XAttribute>
                {
                    new XAttribute("BrandName", String.Format("{0}", item.Hersteller)),
                    new XAttribute("Description", String.Format("{0}", item.Beschreibung)),
                    new XAttribute("LongLabel", String.Format("{0}", item)),
                    new XAttribute("Model", String.Format("{0}", item)),
                    new XAttribute("ProductKind", String.Format("{0}", item)),
                    new XAttribute("CategoryCode", String.Format("{0}", item)),
                    new XAttribute("SellerProductId", item.WawiId),
                    new XAttribute("ShortLabel", item.KurzBeschreibung)
                }.Concat(optionalAttributes).ToArray());
        }

        /// <summary>
        /// Returns null when Discount is zero or negative, so callers must accept a missing
        /// element; XElement.Add ignores null content. DiscountValue is formatted with the current
        /// culture, then commas become dots: 12,5 under a French culture is written as 12.5.
        /// </summary>
        internal static XElement GetDiscountInformationAsXElement(CdiscountArtikel item)
        {
            if (item.Discount > 0)
            {
                XElement xmlDiscount = new XElement("DiscountComponent",
                new XAttribute("DiscountUnit", "1"),
                new XAttribute("DiscountValue", String.Format("{0}", item.Discount).Replace(',', '.')));
                // find out if it is a absolute Discount, or if only the SalesReferencePrice should be set
                if (!String.IsNullOrEmpty(item.DiscountStartDate))
                {
                    // Only DiscountStartDate decides the branch; DiscountEndDate is written as it
                    // is, without its own check.
                    xmlDiscount.Add(
                    new XAttribute("Type", "1"), // 3 = ReferencePriceTypeForFlashmarket, 1 = Standard
                    new XAttribute("EndDate", item.DiscountEndDate),
                    new XAttribute("StartDate", item.DiscountStartDate)
                    );
                }
                else
                {
                    // Without a start date, the article price is sent as the reference price with
                    // Type 3 and fixed start and end values.
                    xmlDiscount.Add
                    (new XAttribute("SalesReferencePrice", item.Preis.ToString(CultureInfo.InvariantCulture).Replace(',', '.')),
                    new XAttribute("Type", "3"), // 3 = ReferencePriceTypeForFlashmarket, 1 = Standard
                    new XAttribute("EndDate", "0001-01-01T00:01"),
                    new XAttribute("StartDate", "0001-01-01T00:01"));
                }

                return xmlDiscount;
            }

            return null;
        }

        /// <summary>
        /// Builds one ShippingInformation element per delivery mode whose Main charge is zero or
        /// more, in the fixed order Standard, Tracked, Registered, Eco, Usual, Comfort, Express,
        /// MondialRelay, RelaisColis, SoColissimo. A negative Main leaves that mode out, and when
        /// every Main is negative the list is empty.
        /// </summary>
        internal static List<XElement> GetShippingInformationAsList(CdiscountArtikel item)
        {
            List<XElement> xmlShipping = new List<XElement>();

            // Charges are formatted with the current culture and commas become dots, so Main 4,9
            // and Additional 1 under a French culture become ShippingCharges 4.9 and
            // AdditionalShippingCharges 1.
            if (item.Delivery.Standard.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Standard.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Standard.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Standard.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Tracked.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Tracked.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Tracked.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Tracked.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Registered.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Registered.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Registered.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Registered.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Eco.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Eco.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Eco.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Eco.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Usual.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Usual.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Usual.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Usual.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Comfort.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Comfort.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Comfort.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Comfort.Main).Replace(',', '.'))));
            }
            if (item.Delivery.Express.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.Express.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.Express.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.Express.Main).Replace(',', '.'))));
            }
            if (item.Delivery.MondialRelay.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.MondialRelay.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.MondialRelay.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.MondialRelay.Main).Replace(',', '.'))));
            }
            if (item.Delivery.RelaisColis.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.RelaisColis.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.RelaisColis.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.RelaisColis.Main).Replace(',', '.'))));
            }
            if (item.Delivery.SoColissimo.Main >= 0)
            {
                xmlShipping.Add(new XElement("ShippingInformation",
                        new XAttribute("AdditionalShippingCharges", String.Format("{0}", item.Delivery.SoColissimo.Additional).Replace(',', '.')),
                        new XAttribute("DeliveryMode", String.Format("{0}", item.Delivery.SoColissimo.ModeString)),
                        new XAttribute("ShippingCharges", String.Format("{0}", item.Delivery.SoColissimo.Main).Replace(',', '.'))));
            }

            return xmlShipping;
        }
        #endregion
        /// <summary>
        /// GetBestellungen sets the start of the order window; both End properties read
        /// DateTime.Now each time they are read, so the window always ends at the moment of the
        /// query.
        /// </summary>
        private DateTime _beginCreationDate;
        private DateTime EndCreationDate => DateTime.Now;
        private DateTime _beginModificationDate;
        private DateTime EndModificationDate => DateTime.Now;

        // AutoMapper
        internal static CdiscountArtikel AutoMapArtikelToCDiscountArtikel(Artikel sourceArtikel)
        {
            // The static Mapper is configured again on every call with a default Artikel to
            // CdiscountArtikel map, which copies properties with matching names; this
            // configuration is process-wide and shared by all callers.
            Mapper.Initialize(cfg => cfg.CreateMap<Artikel, CdiscountArtikel>());
            var config = new MapperConfiguration(cfg => cfg.CreateMap<Artikel, CdiscountArtikel>());
            config.CreateMapper();
            return Mapper.Map<CdiscountArtikel>(sourceArtikel);
        }

        /// <summary>
        /// Read by StandardHeaderMessage each time a header is built.
        /// </summary>
        public string ApiToken => _apiToken;

        /// <summary>
        /// Builds a new header on every read, so each call picks up the latest _apiToken. The
        /// localization fixes France, euro, two decimals and French. Reading it before OnCreate
        /// throws a NullReferenceException because it dereferences _cdiscountAccess.
        /// </summary>
        public CDiscountAPI.HeaderMessage StandardHeaderMessage => new CDiscountAPI.HeaderMessage()
        {
            Context = new CDiscountAPI.ContextMessage
            {
                CatalogID = 1,
                CustomerID = "123",
                CustomerPoolID = 1,
                SiteID = 100
            },
            Localization = new CDiscountAPI.LocalizationMessage
            {
                Country = CDiscountAPI.Country.Fr,
                Currency = CDiscountAPI.Currency.Eur,
                DecimalPosition = 2,
                Language = CDiscountAPI.Language.Fr
            },
            Security = new CDiscountAPI.SecurityContext
            {
                TokenId = ApiToken,
                UserName = _cdiscountAccess.User
            },
            Version = "1.0",

        };

        // https://sts.cdiscount.com/users/httpIssue.svc/help has GetToken:
        public const string GetTokenUri = "https://sts.cdiscount.com/users/httpIssue.svc/?realm=https://wsvc.cdiscount.com/MarketplaceAPIService.svc";

        /// <summary>
        /// Every read runs a full token check and order fetch, so reading it twice queries the
        /// marketplace twice.
        /// </summary>
        public override List<Bestellung> Bestellungen => GetBestellungen();
        /// <summary>
        /// Queries one page of orders with their lines. A null state list means every value of
        /// OrderStateEnum. It returns the order list when it has entries, and otherwise an empty
        /// array. A warning is logged only when the result reports a failed operation.
        /// </summary>
        private CDiscountAPI.Order[] ReceiveOrders(DateTime? beginCreationDate,
                      DateTime? endCreationDate,
                      DateTime? beginModificationDate,
                      DateTime? endModificationDate,
                      CDiscountAPI.OrderStateEnum[] orderStates = null)
        {
            CDiscountAPI.OrderFilter filter = new CDiscountAPI.OrderFilter()
            {
                BeginCreationDate = beginCreationDate,
                BeginModificationDate = beginModificationDate,
                EndCreationDate = endCreationDate,
                EndModificationDate = endModificationDate,
                States = orderStates ?? (CDiscountAPI.OrderStateEnum[])Enum.GetValues(typeof(CDiscountAPI.OrderStateEnum)),
                FetchOrderLines = true,
                OrderType = CDiscountAPI.OrderTypeEnum.None
            };

            var orderResult = _client.GetOrderList(StandardHeaderMessage, filter);

            if (orderResult != null && orderResult.OrderList.Length != 0)
            {
                return orderResult.OrderList;
            }
            else if (orderResult != null && !orderResult.OperationSuccess)
            {
                Log.Warning($"Cdiscount ReceiveOrders: {orderResult.ErrorMessage}");
            }

            return new CDiscountAPI.Order[0];
        }
        /// <summary>
        /// Cancelled orders are reported as confirmed without any API call. All others are sent as
        /// AcceptedBySeller, and CdiscountOrders receives both callbacks together with the original
        /// info.
        /// </summary>
        public override void SetAuftragsbestätigung(BestellungsInfo info, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
        {
            var apiTokenError = CheckApiToken();
            if (apiTokenError != null)
            {
                onError(apiTokenError.ToList());
                return;
            }

            if (info.Bestellung.BestellStatus == Status.Storniert)
            {
                onSuccess(info.Bestellung);
                return;
            }

            CdiscountOrders.CreateConfirmation(this.unicorn, this.Shop, this._client, StandardHeaderMessage, info.Bestellung, CDiscountAPI.OrderStateEnum.AcceptedBySeller, onSuccess, onError, param3: info);
        }

        /// <summary>
        /// Sends the order as RefusedBySeller without its own token check. When called from
        /// GetStorno, GetBestellungen has just run that check. The success callback receives an
        /// empty string.
        /// </summary>
        public override void SetStorno(Storno storno, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            CdiscountOrders.CreateConfirmation(this.unicorn, this.Shop, this._client, StandardHeaderMessage, storno.Bestellung, CDiscountAPI.OrderStateEnum.RefusedBySeller, (bestellung) => onSuccess(""), onError, param3: storno);
        }

        /// <summary>
        /// Only the first delivery note and its first package are used. The carrier is copied onto
        /// the order before the Shipped confirmation carries the tracking number and URL, and
        /// success is reported with a null VersandInfo.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            var apiTokenError = CheckApiToken();
            if (apiTokenError != null)
            {
                onError(apiTokenError.ToList());
                return;
            }

            if (info.LieferscheinVersandInfos.Count == 0)
            {
                onError(ItemError.Bestellungen.LieferscheinIsMissing.ToList());
                return;
            }

            if (info.LieferscheinVersandInfos[0].VersandInfos.Count <= 0) //in 99% it will be just 1 Paket
            {
                onError(ItemError.Bestellungen.PaketIsMissing.ToList());
                return;
            }

            var versandInfo = info.LieferscheinVersandInfos[0].VersandInfos[0];
            info.Bestellung.VersandDienstleister = versandInfo.Versanddienstleister;
            CdiscountOrders.CreateConfirmation(this.unicorn, this.Shop, this._client, StandardHeaderMessage, info.Bestellung, CDiscountAPI.OrderStateEnum.Shipped, (bestellung) => onSuccess(null), onError, versandInfo.TrackingNummer, versandInfo.TrackingUrl, info);
        }

        /// <summary>
        /// Fetches orders again and refuses, on the marketplace, every cancelled order not yet
        /// marked canceled locally. Stornos are collected inside the callbacks, so the returned
        /// list holds only those whose callbacks ran before the method returns.
        /// </summary>
        public override List<Storno> GetStorno(int days)
        {
            List<Storno> stornos = new List<Storno>();

            foreach (Bestellung bestellung in GetBestellungen())
            {
                if (bestellung.BestellStatus == Status.Storniert && bestellung.Storno != null)
                {
                    var unicornOrder = UBestellung.GetByShopId(unicorn, Shop, bestellung);
                    // An order unknown locally or not yet marked canceled still needs its refusal
                    // sent.
                    if (unicornOrder == null || !unicornOrder.Canceled)
                    {
                        SetStorno(bestellung.Storno, (suc) =>
                        {
                            stornos.Add(bestellung.Storno);

                        },
                        (errors) =>
                        {
                            // An error saying the order is already cancelled or already in that
                            // state still counts as a completed cancellation.
                            if (errors.Any(error => error.Code == ItemError.Bestellungen.OrderAlreadyCancelled.Code)
                                || errors.Any(error => error.Code == ItemError.Bestellungen.OrderStateAlreadySet.Code))
                            {
                                stornos.Add(bestellung.Storno);
                                return;
                            }

                            // Any other error is only logged; the order is left out and found
                            // again on the next call.
                            Log.Warning("Could not set {0} Storno: {1}", bestellung, errors.AsString());
                        });
                    }
                }
            }

            return stornos;
        }

        /// <summary>
        /// Returns the cancellation for an order, or null when neither the order state nor its
        /// lines show one. The order-level state is checked first and decides alone when it
        /// matches. Line states are checked only when the local status is neither Bestaetigt nor
        /// Storniert. Example: WaitingForShipmentAcceptation with a line in
        /// CancelledBeforePaymentByCustomer gives CancelledByCustomer.
        /// </summary>
        private Storno MapStornoReason(Bestellung bestellung, CDiscountAPI.Order order)
        {
            if (bestellung == null || order == null)
            {
                return null;
            }

            if (order.OrderState != null)
            {
                switch (order.OrderState)
                {
                    case CDiscountAPI.OrderStateEnum.CancelledByCustomer:
                        return new Storno(bestellung, StornoReason.CancelledByCustomer);
                    case CDiscountAPI.OrderStateEnum.BlockedRepeatedLitigationSuspicion:
                    case CDiscountAPI.OrderStateEnum.BlockedRepeatedLitigationSuspicionConfirmation:
                        return new Storno(bestellung, StornoReason.LitigationSuspicion);
                    case CDiscountAPI.OrderStateEnum.BlockedFraudSuspicion:
                    case CDiscountAPI.OrderStateEnum.BlockedFraudSuspicionConfirmation:
                        return new Storno(bestellung, StornoReason.FraudSuspicion);
                    case CDiscountAPI.OrderStateEnum.RefusedBySeller:
                        return new Storno(bestellung, StornoReason.RefusedBySeller);
                    case CDiscountAPI.OrderStateEnum.PaymentRefused:
                        return new Storno(bestellung, StornoReason.PaymentRefused);
                    case CDiscountAPI.OrderStateEnum.ShipmentRefusedBySeller:
                    case CDiscountAPI.OrderStateEnum.RefusedNoShipment:
                        return new Storno(bestellung, StornoReason.NoShipment);
                    case CDiscountAPI.OrderStateEnum.NonPickedUpByCustomer:
                        return new Storno(bestellung, StornoReason.NonPickedUpByCustomer);
                    case CDiscountAPI.OrderStateEnum.AutomaticCancellation:
                        return new Storno(bestellung, StornoReason.AutomaticCancellation);
                }
            }

            if (bestellung.BestellStatus != Status.Bestaetigt && bestellung.BestellStatus != Status.Storniert)
            {
                // GetBestellungen calls this only for orders with at least one line; customer
                // cancellation is tested before a refused payment, so a mix of both yields
                // CancelledByCustomer.
                if (order.OrderLineList.Any(o => o.AcceptationState == CDiscountAPI.AcceptationStateEnum.CancelledAfterPaymentByCustomer
                                              || o.AcceptationState == CDiscountAPI.AcceptationStateEnum.CancelledBeforeNotificationByCustomer
                                              || o.AcceptationState == CDiscountAPI.AcceptationStateEnum.CancelledBeforePaymentByCustomer
                                              || o.AcceptationState == CDiscountAPI.AcceptationStateEnum.RefundedAfterCustomerCancellation))
                {
                    return new Storno(bestellung, StornoReason.CancelledByCustomer);
                }

                if (order.OrderLineList.Any(o => o.AcceptationState == CDiscountAPI.AcceptationStateEnum.PaymentRefused))
                {
                    return new Storno(bestellung, StornoReason.PaymentRefused);
                }
            }

            return null;
        }

        /// <summary>
        /// On a token failure it returns an empty list without logging. Otherwise it fetches orders
        /// created or modified in the configured window, converts each one, marks incomplete
        /// invoice addresses and maps cancellations. An order that fails to convert is logged and
        /// left out.
        /// </summary>
        private List<Bestellung> GetBestellungen()
        {
            var checkApiTokenError = CheckApiToken();
            if (checkApiTokenError != null)
                return new List<Bestellung>();

            List<Bestellung> bestellungen = new List<Bestellung>();
            try
            {
                int days = (int)this.re.BestellungZeitraum;
                Log.ReleaseVerbose($"Check for new Cdiscount orders since {days} days");

                // The window starts at midnight: a BestellungZeitraum of 7 starts at today minus
                // seven days, 00:00, and runs until now.
                this._beginCreationDate = DateTime.Today.AddDays(-days);
                this._beginModificationDate = this._beginCreationDate;

                var states = new List<CDiscountAPI.OrderStateEnum>
                {
                    CDiscountAPI.OrderStateEnum.CancelledByCustomer,
                    CDiscountAPI.OrderStateEnum.AutomaticCancellation,
                    CDiscountAPI.OrderStateEnum.RefusedBySeller,
                    CDiscountAPI.OrderStateEnum.AcceptedBySeller,
                    CDiscountAPI.OrderStateEnum.PaymentInProgress,
                    CDiscountAPI.OrderStateEnum.WaitingForShipmentAcceptation,
                    CDiscountAPI.OrderStateEnum.PaymentRefused,
                    CDiscountAPI.OrderStateEnum.ShipmentRefusedBySeller,
                    CDiscountAPI.OrderStateEnum.ValidatedFianet,
                    CDiscountAPI.OrderStateEnum.RefusedNoShipment,
                    CDiscountAPI.OrderStateEnum.AvailableOnStore,
                    CDiscountAPI.OrderStateEnum.NonPickedUpByCustomer,
                    CDiscountAPI.OrderStateEnum.PickedUp
                };

                // Orders still waiting for seller acceptance are fetched only when the settings
                // choose the Angenommen order mode.
                if (this.re.BestellungArt == ShopSettings.BestellungArtEnum.Angenommen)
                {
                    states.Add(CDiscountAPI.OrderStateEnum.WaitingForSellerAcceptation);
                }

                foreach (var order in ReceiveOrders(this._beginCreationDate, this.EndCreationDate, this._beginModificationDate, this.EndModificationDate, states.ToArray()))
                {
                    try
                    {
                        // Orders without lines are skipped before conversion.
                        if (order.OrderLineList == null || order.OrderLineList.Length == 0)
                        {
                            continue;
                        }

                        Bestellung bestellung = CdiscountConverters.ConvertCDiscountOrderToBestellung(order, this.re, this.unicorn, this.Shop);
                        var rechnungsadresse = bestellung.Kunde?.Adresse;
                        if(rechnungsadresse != null)
                        {
                            // A missing street or city marks the order as faulty, unless it is
                            // already confirmed or cancelled.
                            if (String.IsNullOrEmpty(rechnungsadresse.Straße) || String.IsNullOrEmpty(rechnungsadresse.Ort))
                            {
                                // Invoice Address is incomplete
                                if (bestellung.BestellStatus != Status.Bestaetigt && bestellung.BestellStatus != Status.Storniert)
                                {
                                    // No Error should be thrown for canceld or confirmed orders
                                    bestellung.BestellStatus = Status.Fehlerhaft;
                                }
                            }

                        }
                        // Runs after the address check, so a detected cancellation overrides a
                        // Fehlerhaft status.
                        bestellung.Storno = MapStornoReason(bestellung, order);
                        if (bestellung.Storno != null)
                        {
                            bestellung.BestellStatus = Status.Storniert;
                        }
                        bestellungen.Add(bestellung);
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

            return bestellungen;
        }

        /// <summary>
        /// Replaces the article's flags with a single flag and a time of now plus the span;
        /// TimeSpan.FromMinutes(5) at 14:00 gives 14:05.
        /// </summary>
        public static void SuppressArtikel(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag flag, TimeSpan suppressTimeSpan)
        {
            UArtikel.OverwriteFlags(unicorn, shop, artikel, flag, DateTime.Now + suppressTimeSpan);
        }

        private void GetCdiscountCategories(String[] eans)
        {
            var error = CheckApiToken();

            if (error != null)
            {
                return;
            }
            var categoryTreeMessage = _client.GetAllAllowedCategoryTree(StandardHeaderMessage);

            if (categoryTreeMessage.ErrorList.Length != 0)
            {
                return;
            }

            CDiscountAPI.CategoryTree rootTree = categoryTreeMessage.CategoryTree;
            CDiscountAPI.CategoryTreeModel[] childCategories = rootTree.ChildrenCategoryList;
        }

        /// <summary>
        /// No shipping classes are offered for this marketplace.
        /// </summary>
        public override List<string> VersandKlassen => new List<string>();

        /// <summary>
        /// Takes user and password from the given settings rather than the loaded ones, and
        /// validates them by fetching a token.
        /// </summary>
        public override bool ValidateCredentials(ShopSettings _shopSettings)
        {
            var credentials = _shopSettings.Access.To<CDiscountAccess>();
            return ValidateCredentials(credentials.User, credentials.Password);
        }

        /// <summary>
        /// The dynamic casts let string arguments bind to CreateNewToken's string parameters; a
        /// null argument falls back to the stored credential, and a non-string one makes the
        /// runtime binder throw here. A successful check also replaces the connector's current
        /// token.
        /// </summary>
        public override bool ValidateCredentials(object param1, object param2 = null, object param3 = null, object param4 = null)
        {
            if (CreateNewToken((dynamic)param1, (dynamic)param2) != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// No base, article or category fields are required for this marketplace, so all three
        /// checks return empty lists.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase() => new List<ArtikelBaseFields>();

        public override List<ArtikelFields> AssertArtikel() => new List<ArtikelFields>();

        public override List<KategorieFields> AssertKategorien() => new List<KategorieFields>();
    }
}
