/*
 * Links articles from the merchandise management system to a marketplace dealer API. Requests are
 * built as UploadRequest or DownloadRequest objects and run through the base class's
 * ExecuteSyncTask or ExecuteSync, with work batched 20 articles at a time. OnCreate must run
 * before any upload, because it loads the marketplace and shop settings and the access data, and
 * picks the test or live endpoints. Uploads sort articles into sent, deleted, skipped or failed,
 * and deletion either removes listings or hides them through a quick set. Every article's outcome
 * goes back through its ResultTask success or error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Marketplace.Enums;
using Draderel.Utils;
using Draderel.Wawi;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Access data converted from the shop settings in OnCreate and handed to every request
        /// this connector builds.
        /// </summary>
        private MeinPaketAccess access;
        /// <summary>
        /// Loaded in OnCreate; the quick-set methods try to reload it when it is still null, and
        /// uploads read VersandKlassenMapping from it null-safely.
        /// </summary>
        private MarketplaceSettings marketplaceSettings;
        private const int quotaExceededWaitHours = 4;

        private MeinPaketShopSettings meinPaketShopSettings;
        private ShopSettings settings;
        private ShopSettings ShopSettings => re;

        /// <summary>
        /// Default endpoints, replaced in OnCreate by the test or live pair depending on
        /// UsePlayground.
        /// </summary>
        private string syncApiUrl = "https://de.allyouneed.com/dealerapi/xml";
        private string asyncApiUrl = "https://de.allyouneed.com/dealerapi/xmlAsync";

        private readonly Dictionary<string, UploadRequest> asyncTasks = new Dictionary<string, UploadRequest>();


        /// <summary>
        /// Attribute names mapped to the value type each one takes; lookups need the exact key,
        /// umlauts and case included, because the dictionary uses the default string comparer.
        /// </summary>
        public readonly Dictionary<string, ValueType> AllowedAttributes = new Dictionary<string, ValueType>
        {
            {"Farbe",ValueType.Text},
            {"Größe",ValueType.Text},
            {"Abmessung",ValueType.Text},
            {"Radius",ValueType.Number},
            {"Stärke",ValueType.Number},
            {"Durchmesser",ValueType.Number},
            {"Geschmacksrichtung",ValueType.Text},
            {"Format",ValueType.Text},
            {"Plattform",ValueType.Text},
            {"Länge",ValueType.Number},
            {"Breite",ValueType.Number},
            {"Brustumfang",ValueType.Text},
            {"Cup",ValueType.Text},
            {"Anzahl",ValueType.Text},
            {"Material",ValueType.Text},
            {"Beschriftung",ValueType.Text},
            {"Modell",ValueType.Text},
            {"Zylinder",ValueType.Number},
            {"Achse",ValueType.Number},
            {"Abteilung",ValueType.Text},
            {"Ärmellänge",ValueType.Text},
            {"Fassung",ValueType.Text},
            {"Hauptmaterial",ValueType.Text},
            {"Herstellungsland",ValueType.Text},
            {"Geschwindigkeitsindex",ValueType.Text},
            {"Höhe",ValueType.Text},
            {"Jahr",ValueType.Number},
            {"Kollektion",ValueType.Text},
            {"Kragenform",ValueType.Text},
            {"Marke",ValueType.Text},
            {"Motiv",ValueType.Text},
            {"Optik",ValueType.Text},
            {"Sets",ValueType.Text},
            {"Sprache",ValueType.Text},
            {"Stil",ValueType.Text},
            {"Typ",ValueType.Text},
            {"Mahlgrad",ValueType.Text},
            {"Gewicht",ValueType.Text},
        };

        /// <summary>
        /// The base batching class hands this connector at most 20 articles per call.
        /// </summary>
        protected override int BatchSize => 20;


        /// <summary>
        /// The feature flags passed to the base class declare what this marketplace can receive,
        /// such as variation combinations, shipping costs, order states and tracking numbers.
        /// </summary>
        public MeinPaketConnector(UShop shop) : base(shop, "Mein Paket", Features.NumbersAllowed, Features.SendVariationCombinations, Features.ExtractMerkmale, Features.ExtractVariationCombinations, Features.SendMultipleVariationValues, Features.ExtractProductProperties, Features.ExportProductProperties, Features.ManufacturerExport, Features.SendShippingCosts, Features.NoRelatedShops, Features.ExtractHtmlContent, Features.SendOrderStates, Features.SendTrackingNumbers, Features.ExtractProductProperties, Features.UseEanAsManufacturerNumber, Features.NoUnits, Features.Bilder)
        {
            // Clearing first and then adding one entry leaves prepayment by bank transfer as the
            // only supported payment method.
            this.SupportedZahlungsarten.Clear();
            this.SupportedZahlungsarten.Add(Zahlungsart.ÜberweisungVorkasse);
        }


        public override void OnCreate()
        {
            base.OnCreate();

            marketplaceSettings = SettingsConnector.LoadSettings(this.unicorn, this.Shop.Marketplace);
            // The false argument is passed through to SettingsConnector.LoadSettings for the
            // shop-level settings; the settings object loaded here feeds the three conversions
            // below.
            this.settings = SettingsConnector.LoadSettings(this.unicorn, this.Shop, false);

            meinPaketShopSettings = settings.To<MeinPaketShopSettings>();

            this.access = settings.Access.To<MeinPaketAccess>();

            // Both URLs switch together, so sync and async calls always target the same
            // environment.
            this.syncApiUrl = settings.UsePlayground ? "https://mp-api.mepa-home.de/dealerapi/xml" : "https://de.allyouneed.com/dealerapi/xml";
            this.asyncApiUrl = settings.UsePlayground ? "https://mp-api.mepa-home.de/dealerapi/xmlAsync" : "https://de.allyouneed.com/dealerapi/xmlAsync";

            purgeOrder = PurgeOrder.ArtikelKategorie;
        }

        public override int SuppressMinutes => 30;

        public override List<string> OnlyAllowedTags
        {
            get
            {
                return onlyAllowedTags;
            }
        }

        /// <summary>
        /// The public overloads let callers choose retry; the base overrides always pass true.
        /// </summary>
        public void AddArtikel(List<ResultTask<Artikel>> artikelList, bool retry)
        {
            UploadArtikel(UploadType.Add, artikelList, retry);
        }

        public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {
            UploadArtikel(UploadType.Add, artikelList, true);
        }

        public void SetArtikel(List<ResultTask<Artikel>> artikelList, bool retry)
        {
            UploadArtikel(UploadType.Set, artikelList, retry);
        }
        public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
            UploadArtikel(UploadType.Set, artikelList, true);
        }

        /// <summary>
        /// Each article ends in one of four ways: success without upload, an error callback, a
        /// database error record, or a place in the upload or delete list. Any exception is logged
        /// as a warning and not rethrown.
        /// </summary>
        protected void UploadArtikel(UploadType type, List<ResultTask<Artikel>> artikelList, bool retry = true)
        {
            try
            {
                Log.Transaction("MeinPaket.UploadArtikel({0})", artikelList.Map(x => x.Item).Implode(","));

                List<ResultTask<Artikel>> artikelListWithVariationsAndStock = new List<ResultTask<Artikel>>();
                List<ResultTask<Artikel>> artikelListWithoutStock = new List<ResultTask<Artikel>>();

                foreach (var artikelTask in artikelList)
                {
                    var localArtikel = artikelTask.Item;

                    // Parent articles with variation children are acknowledged with their WawiId
                    // as shop id and are not uploaded themselves.
                    if (localArtikel.VakoArtikel != null && localArtikel.VakoArtikel.Count > 0)
                    {
                        artikelTask.OnSuccess(localArtikel.WawiId.ToString());
                        continue;
                    }

                    // When ShopInsteadOfTrigger is set (greater than 0), an article whose shop
                    // list lacks that shop id is rejected. An article with a null shop list passes
                    // this check.
                    if (localArtikel.Shops != null && this.settings.ShopInsteadOfTrigger > 0 && !localArtikel.Shops.Any(artikelshop => artikelshop.WawiId == this.settings.ShopInsteadOfTrigger))
                    {
                        artikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                        continue;
                    }

                    if (type == UploadType.Add)
                    {
                        // Only new articles are checked for a name; for these, a failure is
                        // written to the database through UArtikel.Error instead of the task's
                        // error callback.
                        var errors = localArtikel.Assert(new List<ArtikelBaseFields> { ArtikelBaseFields.Name });

                        if(errors.Count > 0)
                        {
                            UArtikel.Error(unicorn, this.Shop, localArtikel, ErrorValue.AssertError, errors.Map(x => x.ErrorText).Implode("; "), errors.Map(x => (long)x.ErrorCode));

                            continue;
                        }
                    }

                    // A 12-digit code is padded to 13 digits: "400123456789" becomes
                    // "0400123456789".
                    if (TextUtils.HasContent(localArtikel.Ean, false) && localArtikel.Ean.Length == 12)
                    {
                        localArtikel.Ean = "0" + localArtikel.Ean; // Ean 13 expected
                    }

                    // The cast truncates the stock value, so 0.5 counts as no stock. Without
                    // stock, a Set goes to deletion, while an Add is reported as an error.
                    if ((long)localArtikel.Lagerbestand > 0)
                        artikelListWithVariationsAndStock.Add(artikelTask);
                    else if (type == UploadType.Set)
                        artikelListWithoutStock.Add(artikelTask);
                    else
                        artikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
                }

                // Deletions are sent before the stocked articles are uploaded.
                if (artikelListWithoutStock.Count > 0)
                {
                    DeleteArtikel(artikelListWithoutStock);
                }

                if(marketplaceSettings == null)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        throw new Exception("Keine Marketplace-Exporteinstellungen vorhanden. Folgende Exporteinstellungen werden verwendet: " + marketplaceSettings.ToXML("DefaultMarketplaceSettings"));
                    }, false, Log.LogLevel.Info);
                }

                if (artikelListWithVariationsAndStock.Count > 0)
                {
                    UploadRequest request = new UploadRequest(this.access, type, this.marketplaceSettings, this, retry);
                    // The last argument is false here and true in the quick-set paths; it is
                    // passed on to UploadRequest.Add.
                    request.Add(wawi, unicorn, Shop, artikelListWithVariationsAndStock, marketplaceSettings?.VersandKlassenMapping, false);

                    this.ExecuteSyncTask<UploadResponse>(request, true);
                }
            }
            catch (Exception e)
            {
                Log.Warning("Error on uploading", this.Shop);
                Log.Warning(e, this.Shop);
            }
        }

        public override void SetArtikelQuick(List<ResultTask<Artikel>> artikelList)
        {
            SetArtikelQuick(artikelList, true);
        }

        /// <summary>
        /// storeResultInDb is used both as the request's retry flag and as the flag for
        /// ExecuteSyncTask.
        /// </summary>
        public void SetArtikelQuick(List<ResultTask<Artikel>> artikelList, bool storeResultInDb)
        {
            // Reload attempt whose failure is logged at info level; the request is still sent with
            // whatever settings are present.
            if (marketplaceSettings == null)
            {
                ExceptionUtils.DoCatched(() =>
                    marketplaceSettings = SettingsConnector.LoadSettings(this.unicorn, this.Shop.Marketplace)
                    , false, Log.LogLevel.Info);
            }

            UploadRequest request = new UploadRequest(this.access, UploadType.Set, this.marketplaceSettings, this, storeResultInDb);
            // No stock or shop filtering happens here: every article in the list is sent as a Set.
            request.Add(wawi, unicorn, Shop, artikelList, marketplaceSettings?.VersandKlassenMapping, true);

            this.ExecuteSyncTask<UploadResponse>(request, storeResultInDb);
        }

        public void SetVakoArtikelQuick(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
            SetVakoArtikelQuick(artikel, vakoArtikelList, true);
        }

        /// <summary>
        /// Sends the variations of one parent article as a Set, passing the parent together with
        /// them.
        /// </summary>
        public void SetVakoArtikelQuick(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList, bool storeResultInDb)
        {
            if (marketplaceSettings == null)
            {
                ExceptionUtils.DoCatched(() =>
                    marketplaceSettings = SettingsConnector.LoadSettings(this.unicorn, this.Shop.Marketplace)
                    , false, Log.LogLevel.Info);
            }

            List<ResultTask<VakoArtikel>> vakoArtikelListWithStock = new List<ResultTask<VakoArtikel>>();

            foreach (var vakoArtikelTask in vakoArtikelList)
            {
                var vakoArtikelItem = vakoArtikelTask.Item;

                // Only the shop filter is applied to variations; they get no stock or EAN
                // handling.
                if (vakoArtikelItem.Shops != null && this.settings.ShopInsteadOfTrigger > 0 && !vakoArtikelItem.Shops.Any(artikelshop => artikelshop.WawiId == this.settings.ShopInsteadOfTrigger))
                {
                    vakoArtikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                    continue;
                }

                vakoArtikelListWithStock.Add(vakoArtikelTask);
            }

            UploadRequest request = new UploadRequest(this.access, UploadType.Set, this.marketplaceSettings, this, storeResultInDb);
            request.Add(wawi, unicorn, Shop, artikel, vakoArtikelListWithStock, marketplaceSettings?.VersandKlassenMapping, true);

            this.ExecuteSyncTask<UploadResponse>(request, storeResultInDb);
        }

        /// <summary>
        /// The whole listing comes back from a single synchronous download, and each article is
        /// passed to onArtikel in the order the response returns them.
        /// </summary>
        public override void GetArtikel(Action<Artikel> onArtikel, bool reverse)
        {
            DownloadRequest request = new DownloadRequest(this.access);
            var result = this.ExecuteSync<DownloadResponse>(request, false);
            result.GetArtikel().ForEach(onArtikel);
        }

        /// <summary>
        /// Articles that have never been listed are acknowledged without contacting the API; the
        /// rest are either deleted or hidden.
        /// </summary>
        public void DeleteArtikel(List<ResultTask<Artikel>> artikelList, bool retry = true)
        {
            List<ResultTask<Artikel>> deleteArtikelList = new List<ResultTask<Artikel>>();

            foreach (var artikelTask in artikelList)
            {
                // A listing counts as real only with a non-empty ShopId that is neither "-1" nor
                // "(-1)" after trimming (so " -1 " is excluded) and a positive WawiId.
                if (TextUtils.HasContent(artikelTask.Item.ShopId) && !artikelTask.Item.ShopId.Trim().Equals("-1") && !artikelTask.Item.ShopId.Trim().Equals("(-1)") && artikelTask.Item.WawiId > 0)
                {
                    deleteArtikelList.Add(artikelTask);
                    ExceptionUtils.DoCatched(() =>
                    {
                        Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) zur Löschliste hinzugefügt", artikelTask.Item.Name, artikelTask.Item.WawiId);
                    }, false, Log.LogLevel.Info);
                }
                else
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        Log.ReleaseVerbose("Artikel {0} (kArtikel: {1}) hatte keine ShopId oder ShopId war -1 oder (-1)", artikelTask.Item.Name, artikelTask.Item.WawiId);
                    }, false, Log.LogLevel.Info);
                    // Nothing exists remotely to delete, so the task succeeds with a null shop id.
                    artikelTask.OnSuccess(null);
                }
            }

            // HideInsteadDelete keeps the listing on the marketplace but makes it unpurchasable,
            // instead of removing it.
            if (!meinPaketShopSettings.HideInsteadDelete)
            {
                UploadRequest request = new UploadRequest(this.access, UploadType.Del, this.marketplaceSettings, this, retry);

                request.Delete(deleteArtikelList);

                this.ExecuteSyncTask<UploadResponse>(request, true);
            }
            else
            {
                List<ResultTask<Artikel>> hideArtikelList = new List<ResultTask<Artikel>>();

                foreach (var artikelTask in deleteArtikelList)
                {
                    // Zero stock and a price of 9999.99 are written onto the article object itself
                    // before it is sent.
                    artikelTask.Item.LagerbestandWawi = 0;
                    artikelTask.Item.FinalPreis = 9999.99M;

                    // The new task wraps the original success and error callbacks, so quick-set
                    // results still reach the caller of DeleteArtikel.
                    hideArtikelList.Add(new ResultTask<Artikel>(artikelTask.Item, artikelTask.OnSuccess, artikelTask.OnError));
                }

                // Goes through the overload that stores results in the database and does not use
                // the retry argument.
                SetArtikelQuick(hideArtikelList);
            }
        }
    }
}
