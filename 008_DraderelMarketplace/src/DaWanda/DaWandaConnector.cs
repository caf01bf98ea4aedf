/*
 * Synchronises a shop with a marketplace seller API over HTTP with XML bodies. It lists remote
 * products, uploads and updates articles, pushes quick stock changes and deletes listings. It also
 * imports orders and reports payment, shipment and ratings back. Article uploads flow from
 * AddArtikel or SetArtikel into UploadArtikel, which filters each task, builds a serialized
 * product in BuildArtikelXml and sends it through Request. Request routes GET calls to a shared
 * HTTP helper and POST, PUT and DELETE calls to Post. The API key must be set by OnCreate or
 * ValidateCredentials before any request, because every call sends it as a header; shipping
 * profiles are fetched lazily and cached per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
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
using Draderel.Marketplace.DaWanda.Schema;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;

namespace Draderel.Marketplace.DaWanda
{
    /// <summary>
    /// Batch connector that registers itself with the base under the marketplace name and the
    /// listed feature flags, then answers the base's calls for articles, orders, categories and
    /// shipping classes.
    /// </summary>
    public class DaWandaConnector : BatchMarketplaceConnector
    {
        #region Parameters

        /// <summary>
        /// When true, Bestellungen uses a fixed seven-day window and skips all of its status and
        /// comment filters. It is initialised to false and not reassigned by the constructor shown,
        /// so those DEBUG branches stay inactive.
        /// </summary>
        private readonly bool DEBUG = false;
        /// <summary>
        /// Sent as the X-Dawanda-Provider-Auth header on every request, both in the GET path of
        /// Request and in Post.
        /// </summary>
        private static string providerKey = "YOUR_PROVIDER_KEY";
        /// <summary>
        /// Every action path is appended directly to this base, for example "orders?from=…", so
        /// action strings must not begin with a slash.
        /// </summary>
        private static string APIURL = "https://de.dawanda.com/seller_api/";
        /// <summary>
        /// Appended as the v query parameter only on product calls. Order, category, attribute and
        /// shipping-profile requests are sent without it.
        /// </summary>
        private static string APIVERSION = "1.1";
        /// <summary>
        /// Stays empty until OnCreate loads it from the shop's access settings or
        /// ValidateCredentials overwrites it. It is sent as the X-Dawanda-Auth header on every
        /// call.
        /// </summary>
        private string apiKey = string.Empty;
        /// <summary>
        /// Static, so a single lock covers every connector instance. UploadArtikel and
        /// SetArtikelQuick both hold it. Their nested calls back into SetArtikel or UploadArtikel
        /// run on the same thread, and C# lock is reentrant, so those nested calls do not deadlock.
        /// </summary>
        private static readonly object apiLocker = new object();
        /// <summary>
        /// Cache from shipping-profile name to its id string, filled by fillVersandklassen on first
        /// use and read by BuildArtikelXml and the VersandKlassen property. It is not cleared
        /// anywhere shown, so new remote profiles appear only in a new instance.
        /// </summary>
        private readonly Dictionary<string, string> versandklassen = new Dictionary<string, string>();

        /// <summary>
        /// Tag-name to plain-text-marker table handed to HtmlUtils.HtmlOwnFormat by
        /// GetNewLineString. For example, b and strong map to "**", while li maps to a line break
        /// followed by "- ", so list items become dash lines.
        /// </summary>
        private readonly Dictionary<string, string> htmlFormat = new Dictionary<string, string>()
        {
            {"br", Environment.NewLine},
            {"/p", Environment.NewLine},
            {"b", "**"},
            {"strong", "**"},
            {"h1", "*"},
            {"h2", "*"},
            {"h3", "*"},
            {"i", "+"},
            {"u", "_"},
            {"li", Environment.NewLine + "- "},
            {"em", "_"},
            {"p", Environment.NewLine}
        };

        #endregion

        #region Base

        /// <summary>
        /// Clears and refills the language and payment lists so the base reports exactly these six
        /// languages and these payment types. Orders can still map a payment id to a type that is
        /// absent from this list, such as Apple_Pay.
        /// </summary>
        public DaWandaConnector(UShop shop) : base(shop, "DaWanda", Features.Lagerbestand, Features.Preise, Features.Bestellstatus, Features.Kategorien, Features.Lieferstatus, Features.Zahlungsstatus, Features.Feedback, Features.Gutschein)
        {
            // Clearing first replaces anything the base constructor put in the list, rather than
            // appending to it.
            this.SupportedLanguages.Clear();
            this.SupportedLanguages.Add(Sprache.Deutsch);
            this.SupportedLanguages.Add(Sprache.Englisch);
            this.SupportedLanguages.Add(Sprache.Franzoesisch);
            this.SupportedLanguages.Add(Sprache.Spanisch);
            this.SupportedLanguages.Add(Sprache.Niederlaendisch);
            this.SupportedLanguages.Add(Sprache.Italienisch);
            // Same replace-not-append step for payment types. Zahlungsart.Unbekannt is included
            // because Bestellungen falls back to it for unmapped payment ids.
            this.SupportedZahlungsarten.Clear();
            this.SupportedZahlungsarten.Add(Zahlungsart.Nachnahme);
            this.SupportedZahlungsarten.Add(Zahlungsart.Barzahlung);
            this.SupportedZahlungsarten.Add(Zahlungsart.PayPal);
            this.SupportedZahlungsarten.Add(Zahlungsart.Vorkasse);
            this.SupportedZahlungsarten.Add(Zahlungsart.Ueberweisung);
            this.SupportedZahlungsarten.Add(Zahlungsart.Kreditkartenzahlung);
            this.SupportedZahlungsarten.Add(Zahlungsart.Sofortueberweisung);
            this.SupportedZahlungsarten.Add(Zahlungsart.SofortTransfer);
            this.SupportedZahlungsarten.Add(Zahlungsart.eBayZahlung);
            this.SupportedZahlungsarten.Add(Zahlungsart.EBaySammellieferung);
            this.SupportedZahlungsarten.Add(Zahlungsart.EBayAbzahlung);
            this.SupportedZahlungsarten.Add(Zahlungsart.Unbekannt);
        }

        /// <summary>
        /// Runs the base setup first, then loads this shop's settings into re and reads the API key
        /// from them. Requests made before this call would send an empty X-Dawanda-Auth header.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();

            // re is read later by almost every method, for settings such as ShopInsteadOfTrigger,
            // BestellungZeitraum, ZahlungUebernehmen and RemoveTransparency.
            this.re = SettingsConnector.LoadSettings(unicorn, Shop, false);
            this.apiKey = re.Access.To<DaWandaAccess>().ApiKey;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Turns an HTML description into plain text with light markers for the description field.
        /// The steps run in order: drop list wrappers, drop closing li tags, map the remaining tags
        /// through htmlFormat, decode entities, strip any HTML left, remove stray angle brackets,
        /// then apply a final conversion. Example:
        /// "&lt;ul&gt;&lt;li&gt;Rot&lt;/li&gt;&lt;li&gt;Blau&lt;/li&gt;&lt;/ul&gt;" loses ul and
        /// the closing li tags, and each opening li is handed to the htmlFormat mapping for "li",
        /// which yields dash lines.
        /// </summary>
        private string GetNewLineString(string text)
        {
            // Only the ul and ol wrappers are removed here; the li tags stay so that htmlFormat
            // can turn each item into a "- " line.
            text = HtmlUtils.ReplaceTag(text, "ul", string.Empty, true);
            text = HtmlUtils.ReplaceTag(text, "ol", string.Empty, true);

            // The first pattern takes plain closing li tags. The second pattern catches closing
            // variants with spaces or extra content inside the brackets, so that no closing tag
            // adds a second marker.
            text = Regex.Replace(text, "(</li>)", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "(<.*?/li.*?>)", string.Empty, RegexOptions.IgnoreCase);

            //Html Formatieren in eigens festzulegendes Muster
            text = HtmlUtils.HtmlOwnFormat(text, htmlFormat);

            // Decoding comes after the tag mapping, so an escaped tag such as "&lt;b&gt;" becomes
            // a real tag only now. The tag is then stripped on the next line instead of being
            // turned into "**".
            text = WebUtility.HtmlDecode(text);
            text = HtmlUtils.StripHtml(text);

            // Removes any bracket that survived stripping, for example an unpaired "<" from
            // decoded text, so no tag-like characters reach the API.
            text = text.Replace(">", "").Replace("<", "");

            return HtmlUtils.convertHtmlEncoded(text);
        }

        #endregion

        #region Artikel

        /// <summary>
        /// Reports each remote product once to onArtikel as a bare Artikel holding only ShopId and
        /// WawiId. The seen set is what ends the repeated requests described below.
        /// </summary>
        public override void GetArtikel(Action<Artikel> onArtikel, bool reverse)
        {
            RequestResult result;
            int count;
            // Holds every product id already reported. A later pass whose ids are all in this set
            // leaves count at 0, and the loop ends.
            var seen = new HashSet<string>();
            do
            {
                try
                {
                    // The same first page of up to 500 products is requested on each pass. The
                    // loop ends when a response holds no `product` element not seen before, the
                    // request fails, or the body is empty.
                    result = Request("GET", "products" + $"?v={APIVERSION}&limit=500", null);
                }
                catch (WebException ex)
                {
                    // Maps 401 and 404 to short messages; any other status keeps an empty message.
                    // The result is marked failed either way, so the check below ends the loop.
                    var errMsg = string.Empty;
                    using (var errorResponse = ex.Response as HttpWebResponse)
                    if (errorResponse != null)
                        switch (errorResponse.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                errMsg = "Api key wrong or unauthorized";
                                break;
                            case HttpStatusCode.NotFound:
                                errMsg = "Method not found";
                                break;
                        }

                    result = new RequestResult(errMsg, false);
                }

                // Stops on a failed request or an empty body. No callback is made for that pass.
                if (!result.Success || string.IsNullOrEmpty(result.Message))
                    break;

                // A forward-only reader is enough because the loop only picks the id and sku
                // attributes of each product element; ReadToFollowing finds them at any depth.
                var xmlDoc = XmlReader.Create(new StringReader(result.Message));

                count = 0;
                while (xmlDoc.ReadToFollowing("product"))
                {
                    var shopId = xmlDoc.GetAttribute("id");
                    // HashSet.Add returns false for an id already reported, so the same product is
                    // neither passed on again nor counted.
                    if (!seen.Add(shopId)) continue;

                    count++;
                    // TryParse overwrites the -1 start value, setting it to 0 when the sku is not
                    // a number. The check below therefore turns both a non-numeric sku and the sku
                    // "0" into -1. Example: sku "4711" gives 4711, while sku "A12" gives 0 and
                    // then -1.
                    var itemNo = -1L;
                    long.TryParse(xmlDoc.GetAttribute("sku"), out itemNo);

                    if (itemNo == 0)
                        itemNo = -1;

                    // Only the two keys are set; name, price and stock are not read from the
                    // listing here.
                    onArtikel.Invoke(new Artikel
                    {
                        ShopId = shopId,
                        WawiId = itemNo
                    });
                }
            } while (count != 0);
        }

        /// <summary>
        /// Add uploads ask the API to refresh images (update_required true) and always use the wawi
        /// id as the product key.
        /// </summary>
        public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {
            UploadArtikel(UploadType.Add, true, artikelList);
        }

        /// <summary>
        /// Set uploads send update_required false for the images and may key the product by its
        /// existing ShopId.
        /// </summary>
        public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
            UploadArtikel(UploadType.Set, false, artikelList);
        }

        /// <summary>
        /// Changes only stock where possible, under the shared API lock. Stock is clamped and
        /// compared with the stored value. If it is unchanged the task goes through a full
        /// SetArtikel upload instead, and otherwise a single availability PUT is sent. A failed PUT
        /// also falls back to the full upload. Tasks with no stored record are skipped without any
        /// callback.
        /// </summary>
        public override void SetArtikelQuick(List<ResultTask<Artikel>> artikelList)
        {
            lock (apiLocker)
            {
                foreach (var task in artikelList)
                {
                    var artikel = task.Item;
                    var dbArtikel = UArtikel.GetFromShopId(unicorn, Shop, artikel);
                    // No OnSuccess or OnError is raised for an article without a stored record, so
                    // the caller gets no result for that task.
                    if (dbArtikel == null) continue;

                    // Floors the stock and caps it at 1000; the next line raises anything at or
                    // below 0 to 1. Examples: 1500.7 gives 1000, 3.9 gives 3, and both 0 and -2
                    // give 1.
                    long lagerbestand =
                        Convert.ToInt64(Math.Floor(artikel.Lagerbestand > 1000 ? 1000 : artikel.Lagerbestand));
                    if (lagerbestand <= 0) lagerbestand = 1;

                    // Equal stock does not short-circuit to success; the whole article is re-sent
                    // through SetArtikel, which takes the same lock again on this thread.
                    if (dbArtikel.Bestand == lagerbestand)
                    {
                        this.SetArtikel(new List<ResultTask<Artikel>>() {task});
                    }
                    else if (artikel.Shops == null || re.ShopInsteadOfTrigger <= 0 || artikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
                    {
                        // Any error from the price assertion is reported under the
                        // ArticleHasNoStock error, and no request is sent for this task.
                        var error = artikel.Assert(new List<ArtikelBaseFields>() { ArtikelBaseFields.Preis });

                        if (error != null && error.Count > 0)
                        {
                            task.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
                            continue;
                        }

                        // Titles carrying the variation-combination prefixes are reported as
                        // success with a "not listed" message and are not sent to the API.
                        if (artikel.Name.Contains(VakoArtikel.VakoPrefix) ||
                            artikel.Name.Contains(VakoArtikel.VariantPrefix))
                        {
                            task.OnSuccess($"not listed, invalid title ({artikel.WawiId})");
                            continue;
                        }

                        // The wawi id is the default remote key. With WawiId 42 and ShopId "99",
                        // the result stays "42". With WawiId 0 and ShopId "abc", ShopId "abc" is
                        // used because WawiId is not positive.
                        var shopId = artikel.WawiId.ToString();
                        if (artikel.ShopId.HasContent())
                        {
                            // A `ShopId` that is not numeric leaves `shopIdNumber` at 0, so the `WawiId` is
                            // kept. The `ShopId` is used only when `WawiId` is 0 or less, or when
                            // `ShopId` parses to a negative number.
                            var shopIdNumber = 0;
                            try
                            {
                                shopIdNumber = Convert.ToInt32(artikel.ShopId);
                            }
                            catch
                            {
                            }

                            if (artikel.WawiId <= 0 || shopIdNumber < 0) shopId = artikel.ShopId;
                        }

                        // The chosen key is written back so later steps and the caller see the id
                        // that was actually used in the URL.
                        artikel.ShopId = shopId;

                        // A PUT with no body. Post treats a 204 No Content answer to such a PUT as
                        // success with an empty message.
                        var res = Request("PUT", $"products/{shopId}/attribute/availability/{lagerbestand}?v={APIVERSION}",
                            null);
                        // On failure the task is re-sent as a full Set upload, which runs nested
                        // inside the lock already held.
                        if (res.Success)
                            task.OnSuccess(shopId);
                        else
                            SetArtikel(new List<ResultTask<Artikel>>() {task});
                    }
                    else
                    {
                        // Articles bound to other shops through ShopInsteadOfTrigger are rejected
                        // here without any request.
                        task.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Core upload loop, run under the shared API lock. Each task passes the shop filter, a
        /// once-per-day re-add check for Add and a price assertion, then has its title checked. It
        /// is then built into XML and sent by PUT. The result counts as success only if both HTTP
        /// and the response's status field say so. When usePortalKat is true and the error text
        /// mentions a category, the task is retried once with usePortalKat false. The retry cannot
        /// recurse further because it only happens when usePortalKat is true.
        /// </summary>
        protected void UploadArtikel(UploadType type, bool imageUpdateRequired, List<ResultTask<Artikel>> artikelList, bool usePortalKat = true)
        {
            lock (apiLocker)
            {
                foreach (var task in artikelList)
                {
                    var artikel = task.Item;
                    // The task proceeds when the article has no shop list, when
                    // ShopInsteadOfTrigger is 0 or less, or when one of its shops has that id as
                    // WawiId. Otherwise it falls through to the not-active error below.
                    if (artikel.Shops == null || re.ShopInsteadOfTrigger <= 0 || artikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
                    {
                        // Only for Add: if a deletion of this article, without variant
                        // (SubWawiArtId -1), is recorded within the last day, it is not re-added.
                        // The task fails with ArtikelMaxUploadOncePerDay.
                        if (type == UploadType.Add && UDeletedObjects.WasUploadedOnLastDay(unicorn, Shop, new UArtikel { WawiArtId = artikel.WawiId, SubWawiArtId = -1 }))
                        {
                            task.OnError(Draderel.Common.Exceptions.ItemError.Sonstiges.Kommunikation.ArtikelMaxUploadOncePerDay.ToList());
                            continue;
                        }

                        // Set by BuildArtikelXml's error callback. It keeps the generic "Couldnt
                        // build request" error from being added when a specific error was already
                        // reported.
                        var error = false;

                        // Any error from the price assertion rejects the task under
                        // ArticleHasNoStock before any XML is built.
                        var err = artikel.Assert(new List<ArtikelBaseFields>() { ArtikelBaseFields.Preis });
                        if (err != null && err.Count > 0)
                        {
                            if (type == UploadType.Add)
                            {
                                task.OnError(Draderel.Common.Exceptions.ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
                            }

                            task.OnError(Draderel.Common.Exceptions.ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
                            continue;
                        }

                        // Variation-combination titles are reported as success with a "not listed"
                        // message and are not sent to the API.
                        if (artikel.Name.Contains(VakoArtikel.VakoPrefix) || artikel.Name.Contains(VakoArtikel.VariantPrefix))
                        {
                            task.OnSuccess($"not listed, invalid title ({artikel.WawiId})");
                            continue;
                        }

                        // The callback forwards BuildArtikelXml's own errors, such as a missing
                        // shipping profile, straight to the task and raises the error flag.
                        var articleXML = BuildArtikelXml(artikel, type, usePortalKat, (onError) =>
                        {
                            task.OnError.Invoke(onError);
                            error = true;
                        }, imageUpdateRequired);

                        // BuildArtikelXml returns null only when the shipping profile is missing
                        // or not numeric. A serialization failure there yields an empty document
                        // instead, which Post then sends as an empty body.
                        if (articleXML == null)
                        {
                            if (!error) task.OnError(new ItemError(string.Format("Couldnt build request for article {0}", artikel.Name), false).ToList());
                            Log.Warning("Artikel {0} (ArtNr: {1}) konnte nicht {3} werden: {2}", Shop, artikel.Name, artikel.ArtikelNummer, "", type == UploadType.Add ? "angelegt" : "aktualisiert");
                            continue;
                        }

                        // Add always keys by the wawi id; only Set may switch to ShopId, under the
                        // same rule as in SetArtikelQuick.
                        var shopId = artikel.WawiId.ToString();
                        if (type == UploadType.Set && artikel.ShopId.HasContent())
                        {
                            var shopIdNumber = 0;
                            try
                            {
                                shopIdNumber = Convert.ToInt32(artikel.ShopId);
                            }
                            catch
                            {
                            }

                            if (artikel.WawiId <= 0 || shopIdNumber < 0) shopId = artikel.ShopId;
                        }

                        artikel.ShopId = shopId;
                        
                        // Add and Set both use PUT on the product path; they differ only in the
                        // key chosen above and in the id, sku and update_required values inside
                        // the body.
                        var result = Request("PUT", $"products/{shopId}?v={APIVERSION}", articleXML);
                        // Convert parses the answer into the schema's response type; a failed
                        // parse gives null, which the condition below treats as failure.
                        var response = result.Convert<Draderel.Marketplace.DaWanda.Schema.response>(Shop);
                        // Both the HTTP success and the `status` field of the answer must say
                        // success. `response` is null when conversion fails, which counts as a
                        // failure.
                        if (result.Success && response != null && response.status.ToLower().Trim() == "success")
                        {
                            task.OnSuccess(shopId);
                        }
                        else
                        {
                            // Example: an error text "Category not allowed" triggers one retry
                            // with usePortalKat false. BuildArtikelXml then omits shop_category_id
                            // but still sends category_id from PortalId.
                            if (usePortalKat && result.Message.HasContent())
                            {
                                if (result.Message.ToLower().Contains("category") ||
                                    result.Message.ToLower().Contains("categories") ||
                                    result.Message.ToLower().Contains("kategorie"))
                                {
                                    this.UploadArtikel(type, imageUpdateRequired, new List<ResultTask<Artikel>>() { task }, false);
                                    continue;
                                }
                            }
                            // A null message becomes an empty string, for which MapError returns
                            // its "empty message" error.
                            task.OnError(MapError(result.Message ?? string.Empty).ToList());
                            Log.Warning("Artikel {0} (ArtNr: {1}) konnte nicht {3} werden: {2}", Shop, artikel.Name, artikel.ArtikelNummer, "", type == UploadType.Add ? "angelegt" : "aktualisiert");
                        }
                    }
                    else
                    {
                        task.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Tries several keys in turn and stops at the first one the API accepts: the wawi id, then
        /// ShopId, then for a variation the WawiId and ShopId of the same object. An answer
        /// containing "not found" or "nicht gefunden" also counts as success, because the listing
        /// is gone either way. The error reported at the end comes from the last attempt made.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var result = Request("DELETE", "products/" + artikel.WawiId, null);
            // The first DELETE is sent whatever the wawi id is; its result is only considered when
            // WawiId is not -1.
            if (artikel.WawiId != -1)
                if (result.Success || result.Message.HasContent() && (result.Message.ToLower().Contains("nicht gefunden") || result.Message.ToLower().Contains("not found")))
                {
                    onSuccess(null);
                    return;
                }

            // Second attempt, keyed by the stored ShopId.
            result = Request("DELETE", "products/" + artikel.ShopId, null);
            if (result.Success || result.Message.HasContent() && (result.Message.ToLower().Contains("nicht gefunden") || result.Message.ToLower().Contains("not found")))
            {
                onSuccess(null);
                return;
            }

            // For a variation the same two attempts are repeated on the VakoArtikel view of the
            // same object. If the cast yields null, neither callback is raised.
            if (artikel.IsVako)
            {
                var vako = artikel as VakoArtikel;
                if (vako != null)
                {
                    result = Request("DELETE", "products/" + vako.WawiId, null);
                    if (result.Success || result.Message.HasContent() && (result.Message.ToLower().Contains("nicht gefunden") || result.Message.ToLower().Contains("not found")))
                    {
                        onSuccess(null);
                        return;
                    }

                    result = Request("DELETE", "products/" + vako.ShopId, null);
                    if (result.Success || result.Message.HasContent() && (result.Message.ToLower().Contains("nicht gefunden") || result.Message.ToLower().Contains("not found")))
                    {
                        onSuccess(null);
                        return;
                    }

                    onError(MapError(result.Message).ToList());
                }
            }
            else
            {
                // For a non-variation, the error comes from the ShopId attempt.
                onError(MapError(result.Message).ToList());
            }
        }

        /// <summary>
        /// Maps a German color name, lower-cased and trimmed, to a six-digit hex string without a
        /// leading '#'. An empty or null name gives an empty string. An unknown name is returned
        /// unchanged, with its original case and spaces, so a caller that already passes a hex code
        /// gets it back as is.
        /// </summary>
        private string GetHexColorCode(string colorName)
        {
            if (!colorName.HasContent())
            {
                return string.Empty;
            }

            switch (colorName.ToLower().Trim())
            {
                case "hellblau":
                    return "97cdf5";
                case "hellgrau":
                    return "aaaaaa";
                case "dunkelrot":
                    return "7e0f0b";
                case "gold":
                    return "020202";
                case "orange":
                    return "fb9318";
                case "dunkeltuerkis":
                    return "009e8d";
                case "helltuerkis":
                    return "aefdfe";
                case "lindgruen":
                    return "cacc68";
                case "violett":
                    return "630151";
                case "silber":
                    return "050505";
                case "hellgelb":
                    return "fff869";
                case "pink":
                    return "ff2d81";
                case "gruen":
                    return "008a00";
                case "hellgruen":
                    return "99fe99";
                case "mittelbraun":
                    return "a74220";
                case "dunkelblau":
                    return "04008c";
                case "bronze":
                    return "080808";
                case "hellbeige":
                    return "f0d29c";
                case "lichtblau":
                    return "5c85e1";
                case "dunkelgrau":
                    return "636363";
                case "weiß":
                    return "ffffff";
                case "rot":
                    return "ff0203";
                case "jaegergruen":
                    return "10494a";
                case "bunt":
                    return "0b0b0b";
                case "ocker":
                    return "ffcd77";
                case "tuerkis":
                    return "0eeeef";
                case "oliv":
                    return "655801";
                case "gelb":
                    return "fcff3a";
                case "lila":
                    return "a910b5";
                case "tannengruen":
                    return "264104";
                case "rosa":
                    return "feb6f1";
                case "mittelgruen":
                    return "53dc01";
                case "braun":
                    return "5b2a0a";
                case "beige":
                    return "c9a464";
                case "mittelblau":
                    return "0046e0";
                case "schwarz":
                    return "000000";
                default:
                    return colorName;
            }
        }

        /// <summary>
        /// Builds the product XML for one article and returns null when the shipping profile cannot
        /// be resolved. The steps are: per-language texts, up to four images, price and base price,
        /// image data loading, stock, portal categories and id, category attributes, delivery-time
        /// bucket, colors, shipping profile, shop category and sku, then serialization. Most steps
        /// are wrapped in try blocks that log and continue, so a failure in one field leaves that
        /// field unset rather than stopping the upload.
        /// </summary>
        private XmlDocument BuildArtikelXml(Artikel artikel, UploadType type, bool usePortalKat, Action<List<ItemError>> onError, bool imageUpdateRequired = true)
        {
            var xmlData = new XmlDocument();

            var productObject = new product();

            // One product_text is built per entry in Beschreibungen, keyed by language; a language
            // whose text throws is logged and left out.
            var productTexts = new List<product_text>();
            if (artikel.Beschreibungen != null)
                foreach (var desc in artikel.Beschreibungen)
                    try
                    {
                        var pt = new product_text();
                        // The title prefers the Bezeichnungen entry for the same language, then
                        // the article name. It is stripped of HTML and cut to 50 characters with
                        // an ellipsis.
                        if (artikel.Bezeichnungen != null && artikel.Bezeichnungen.ContainsKey(desc.Key))
                        {
                            pt.title = TextUtils.Cut(HtmlUtils.StripHtml(artikel.Bezeichnungen[desc.Key]).Replace(">", "")
                                .Replace("<", ""), 50, Points.Dreipunkt, true);
                        }
                        else if (artikel.Name.HasContent())
                        {
                            pt.title = TextUtils.Cut(HtmlUtils.StripHtml(artikel.Name).Replace(">", "")
                                .Replace("<", ""), 50, Points.Dreipunkt, true);
                        }

                        // Fallback when the chosen source was empty. The name is tried first, then
                        // every Bezeichnungen entry; the loop does not break, so the last
                        // non-empty entry wins.
                        if (!pt.title.HasContent())
                        {
                            if (artikel.Name.HasContent())
                            {
                                pt.title = TextUtils.Cut(HtmlUtils.StripHtml(artikel.Name).Replace(">", "")
                                    .Replace("<", ""), 50, Points.Dreipunkt, true);
                            }
                            else if (artikel.Bezeichnungen != null)
                            {
                                foreach (var title in artikel.Bezeichnungen)
                                {
                                    if (title.Value.HasContent())
                                    {
                                        pt.title = TextUtils.Cut(HtmlUtils.StripHtml(title.Value).Replace(">", "")
                                            .Replace("<", ""), 50, Points.Dreipunkt, true);
                                    }
                                }
                            }
                        }

                        // A placeholder title is used so the text is never sent without one.
                        if (!pt.title.HasContent())
                        {
                            pt.title = Constants.NameFolgt;
                        }

                        // A null value for this language falls back to the general description.
                        // Both are converted by GetNewLineString and cut to 4999 characters.
                        if (desc.Value != null)
                            pt.description =
                                TextUtils.Cut(GetNewLineString(desc.Value), 4999, Points.Dreipunkt, true);
                        else if (artikel.Beschreibung.HasContent())
                            pt.description =
                                TextUtils.Cut(GetNewLineString(artikel.Beschreibung), 4999, Points.Dreipunkt, true);

                        // An empty converted description falls back in the same order. The last
                        // loop keeps the last non-empty value because it does not break.
                        if (!pt.description.HasContent())
                        {
                            if (artikel.Beschreibung.HasContent())
                            {
                                pt.description = TextUtils.Cut(GetNewLineString(artikel.Beschreibung), 4999, Points.Dreipunkt, true);
                            }
                            else if (artikel.Bezeichnungen != null)
                            {
                                foreach (var fallbackDesc in artikel.Beschreibungen)
                                {
                                    if (fallbackDesc.Value.HasContent())
                                    {
                                        pt.description = TextUtils.Cut(GetNewLineString(fallbackDesc.Value), 4999, Points.Dreipunkt, true);
                                    }
                                }
                            }
                        }

                        // A placeholder description stands in when every source was empty.
                        if (!pt.description.HasContent())
                        {
                            pt.description = Constants.BeschreibungFolgt;
                        }

                        // Search terms become at most 12 comma-joined tags. The text is split on
                        // spaces and commas, each piece is stripped and cut to 100 characters,
                        // empty pieces are skipped, and the joined string is cut to 99 characters
                        // without an ellipsis. Example: "rot, holz  deko" splits into "rot", "",
                        // "holz", "", "deko" and yields "rot,holz,deko".
                        if (artikel.Suchbegriffe.HasContent())
                        {
                            var list = artikel.Suchbegriffe.Split(new[] {' ', ','}).ToList();
                            if (list != null && list.Count > 0)
                            {
                                StringBuilder sb = new StringBuilder();
                                var first = true;
                                var i = 0;
                                foreach (var item in list)
                                {
                                    // i counts only kept pieces, so empty pieces from doubled
                                    // separators do not use up the 12 slots.
                                    if (i < 12)
                                    {
                                        var newitem = TextUtils.Cut(HtmlUtils.StripHtml(item).Replace(">", string.Empty).Replace("<", string.Empty), 100, Points.Dreipunkt, true);
                                        if (newitem.HasContent(true))
                                        {
                                            if (first)
                                            {
                                                sb.Append(newitem);
                                                first = false;
                                            }
                                            else
                                                sb.Append($",{newitem}");

                                            i++;
                                            if (i >= 12) break;
                                        }
                                    }
                                }

                                // The overall cut to 99 can end the string mid-tag even when fewer
                                // than 12 tags were kept.
                                pt.tags = TextUtils.Cut(sb.ToString(), 99, noPoints: true);
                            }
                        }

                        // The language code comes from the description's key. If the key or its
                        // Iso2 is null, the language is left unset.
                        if (desc.Key != null && desc.Key.Iso2 != null) pt.language = desc.Key.Iso2;
                        // When search terms existed but none survived, tags end up empty and get a
                        // placeholder. With no search terms at all, tags stay null and the element
                        // is left out.
                        if (pt.tags != null && pt.tags.Length == 0)
                            pt.tags = Constants.Folgt;

                        // Presence is tested on the attribute without a language, but the value is
                        // read for this text's language. The limits are 300 characters for
                        // customization, 200 for material, manufacturing and size, and 600 for
                        // basic attributes.
                        if (artikel.FindAttribute("Individualisierungsoptionen").HasContent())
                            pt.customization_description = TextUtils.Cut(
                                    HtmlUtils
                                        .StripHtml(
                                            artikel.FindAttribute("Individualisierungsoptionen",
                                                desc.Key)).Replace(">", string.Empty)
                                        .Replace("<", string.Empty), 300, Points.Dreipunkt, true
                                );
                        if (artikel.FindAttribute("Verwendete Materialien").HasContent())
                            pt.material_description = TextUtils.Cut(
                                    HtmlUtils
                                        .StripHtml(
                                            artikel.FindAttribute("Verwendete Materialien", desc.Key))
                                        .Replace(">", string.Empty).Replace("<", string.Empty), 200, Points.Dreipunkt, true
                                );
                        if (artikel.FindAttribute("Herstellungsart").HasContent())
                            pt.manufacturing_description = TextUtils.Cut(
                                HtmlUtils.StripHtml(artikel.FindAttribute("Herstellungsart", desc.Key)).Replace(">", string.Empty).Replace("<",
                                    string.Empty), 200, Points.Dreipunkt, true);
                        if (artikel.FindAttribute("Größe/Maße/Gewicht").HasContent())
                            pt.size_description = TextUtils.Cut(
                                HtmlUtils.StripHtml(artikel.FindAttribute("Größe/Maße/Gewicht", desc.Key)).Replace(">", string.Empty).Replace("<",
                                    string.Empty), 200, Points.Dreipunkt, true);
                        if (artikel.FindAttribute("Wesentliche Merkmale").HasContent())
                            pt.basic_attributes = TextUtils.Cut(
                                HtmlUtils.StripHtml(artikel.FindAttribute("Wesentliche Merkmale", desc.Key)).Replace(">", string.Empty).Replace("<",
                                    string.Empty), 600, Points.Dreipunkt, true);

                        productTexts.Add(pt);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }

            // Used when no text was built, either because Beschreibungen is null or because every
            // language failed. One German text is then built from the name and the general
            // description, with the same fallbacks and limits as above.
            if (productTexts.Count == 0)
                try
                {
                    var pt = new product_text();
                    if (artikel.Name.HasContent())
                    {
                        pt.title = TextUtils.Cut(HtmlUtils.StripHtml(artikel.Name).Replace(">", "")
                            .Replace("<", ""), 50, Points.Dreipunkt, true);
                    }

                    if (!pt.title.HasContent() && artikel.Bezeichnungen != null)
                    {
                        foreach (var title in artikel.Bezeichnungen)
                        {
                            if (title.Value.HasContent())
                            {
                                pt.title = TextUtils.Cut(HtmlUtils.StripHtml(title.Value).Replace(">", "")
                                    .Replace("<", ""), 50, Points.Dreipunkt, true);
                            }
                        }
                    }

                    if (!pt.title.HasContent())
                    {
                        pt.title = Constants.NameFolgt;
                    }

                    if (artikel.Beschreibung.HasContent())
                        pt.description = TextUtils.Cut(GetNewLineString(artikel.Beschreibung), 4999, Points.Dreipunkt, true);

                    if (!pt.description.HasContent() && artikel.Beschreibungen != null)
                    {
                        foreach (var fallbackDesc in artikel.Beschreibungen)
                        {
                            if (fallbackDesc.Value.HasContent())
                            {
                                pt.description = TextUtils.Cut(GetNewLineString(fallbackDesc.Value), 4999, Points.Dreipunkt, true);
                            }
                        }
                    }

                    if (!pt.description.HasContent())
                    {
                        pt.description = Constants.BeschreibungFolgt;
                    }

                    if (artikel.Suchbegriffe.HasContent())
                    {
                        var list = artikel.Suchbegriffe.Split(new[] {' ', ','}).ToList();
                        if (list != null && list.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            var first = true;
                            var i = 0;
                            foreach (var item in list)
                            {
                                if (i < 12)
                                {
                                    var newitem = TextUtils.Cut(HtmlUtils.StripHtml(item).Replace(">", string.Empty).Replace("<", string.Empty), 100, Points.Dreipunkt, true);
                                    if (newitem.HasContent(true))
                                    {
                                        if (first)
                                        {
                                            sb.Append(newitem);
                                            first = false;
                                        }
                                        else
                                            sb.Append($",{newitem}");

                                        i++;
                                        if (i >= 12) break;
                                    }
                                }
                            }

                            pt.tags = TextUtils.Cut(sb.ToString(), 99, noPoints: true);
                        }
                    }

                    // The single fallback text is always marked German, whatever the article's
                    // languages.
                    pt.language = "de";

                    if (pt.tags != null && pt.tags.Length == 0)
                        pt.tags = Constants.Folgt;

                    // Here attributes are read without a language argument, matching the
                    // German-only fallback text.
                    if (artikel.FindAttribute("Individualisierungsoptionen").HasContent())
                        pt.customization_description = TextUtils.Cut(
                                HtmlUtils
                                    .StripHtml(
                                        artikel.FindAttribute("Individualisierungsoptionen")).Replace(">", string.Empty)
                                    .Replace("<", string.Empty), 300, Points.Dreipunkt, true
                            );
                    if (artikel.FindAttribute("Verwendete Materialien").HasContent())
                        pt.material_description = TextUtils.Cut(
                                HtmlUtils
                                    .StripHtml(
                                        artikel.FindAttribute("Verwendete Materialien"))
                                    .Replace(">", string.Empty).Replace("<", string.Empty), 200, Points.Dreipunkt, true
                            );
                    if (artikel.FindAttribute("Herstellungsart").HasContent())
                        pt.manufacturing_description = TextUtils.Cut(
                            HtmlUtils.StripHtml(artikel.FindAttribute("Herstellungsart")).Replace(">", string.Empty).Replace("<",
                                string.Empty), 200, Points.Dreipunkt, true);
                    if (artikel.FindAttribute("Größe/Maße/Gewicht").HasContent())
                        pt.size_description = TextUtils.Cut(
                            HtmlUtils.StripHtml(artikel.FindAttribute("Größe/Maße/Gewicht")).Replace(">", string.Empty).Replace("<",
                                string.Empty), 200, Points.Dreipunkt, true);
                    if (artikel.FindAttribute("Wesentliche Merkmale").HasContent())
                        pt.basic_attributes = TextUtils.Cut(
                            HtmlUtils.StripHtml(artikel.FindAttribute("Wesentliche Merkmale")).Replace(">", string.Empty).Replace("<",
                                string.Empty), 600, Points.Dreipunkt, true);

                    productTexts.Add(pt);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }

            // At this point the array may still be empty if the fallback block threw; it is sent
            // as is.
            productObject.product_texts = productTexts.ToArray();

            //Bilder
            var productImages = new List<product_image>();
            // addedImages removes duplicate URLs, and the Count < 4 checks below stop at four
            // images.
            var addedImages = new List<string>();
            // Tracks whether a standard image has been set, so that at most one image is flagged
            // standard even when several are marked as default.
            var standSetted = false;

            // Sorting is applied to the article's own list before selection, so with SortImages
            // the first four after sorting are sent.
            if (artikel.ArtikelBilder != null)
            {
                //sortieren
                if (appSettings.SortImages)
                    artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);

                // Only images that JtlConnector.HasImage accepts for this article, and that have a
                // non-empty URL, are taken.
                foreach (var bild in artikel.ArtikelBilder)
                    if (JtlConnector.HasImage(wawi, Shop, artikel, bild))
                        if (bild.Url.HasContent() && productImages.Count < 4 && !addedImages.Contains(bild.Url))
                        {
                            productImages.Add(new product_image
                            {
                                uri = bild.Url,
                                standard = !standSetted && bild.DefaultImage,
                                standardSpecified = true
                            });

                            if (bild.DefaultImage) standSetted = true;

                            addedImages.Add(bild.Url);
                        }
            }

            // The parent's images are used only when the article itself produced none. An image
            // qualifies if either the variant or the parent has it.
            if (productImages.Count == 0 && artikel.Parent != null && artikel.Parent.ArtikelBilder != null)
            {
                //sortieren
                if (appSettings.SortImages)
                    artikel.Parent.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.Parent.ArtikelBilder, artikel.Parent);

                foreach (var bild in artikel.Parent.ArtikelBilder)
                    if (JtlConnector.HasImage(wawi, Shop, artikel, bild) || JtlConnector.HasImage(wawi, Shop, artikel.Parent, bild))
                        if (bild.Url.HasContent() && productImages.Count < 4 && !addedImages.Contains(bild.Url))
                        {
                            productImages.Add(new product_image
                            {
                                uri = bild.Url,
                                standard = !standSetted && bild.DefaultImage,
                                standardSpecified = true
                            });

                            if (bild.DefaultImage) standSetted = true;

                            addedImages.Add(bild.Url);
                        }
            }

            // With no usable image, one fixed placeholder URL is sent and marked standard.
            if (productImages.Count == 0)
            {
                productImages.Add(new product_image
                {
                    uri = "http://support.vendor.example/gfx/no_picture.jpg",
                    standard = true,
                    standardSpecified = true
                });

                standSetted = true;
            }

            // If no chosen image was a default image, the first one becomes standard, so every
            // upload flags exactly one image.
            if (!standSetted && productImages.Count > 0)
            {
                productImages[0].standard = true;
            }

            // update_required comes from the caller: true for Add and false for Set, telling the
            // API whether to refresh the images.
            productObject.images = new product_images
            {
                image = productImages.ToArray(),
                update_required = imageUpdateRequired,
                update_requiredSpecified = true
            };

            //preiset
            productObject.pricing_information = new pricing_information();

            // The price is sent in cents. The reduced price is used only when it is positive and
            // below the regular price; Convert.ToInt32 rounds to the nearest integer, with ties to
            // even. Example: Preis 19.99 and PreisReduziert 14.5 give 1450; PreisReduziert 0 gives
            // 1999.
            productObject.pricing_information.cents = artikel.PreisReduziert > 0 && artikel.PreisReduziert < artikel.Preis ? Convert.ToInt32(artikel.PreisReduziert * 100) : Convert.ToInt32(artikel.Preis * 100);

            // The currency is fixed, whatever currency the article's price is held in.
            productObject.pricing_information.currency = "EUR";
            if (artikel.Grundpreis != null)
            {
                try
                {
                    // The base-price quantity is expressed in thousandths of the unit. Example:
                    // 0.5 kg gives 500. Some units rescale it further below: 2 m gives 2000 ×
                    // 1000, and 50 cm gives 50000 / 10 = 5000. The integer division truncates.
                    var bLE = Convert.ToInt32(artikel.Grundpreis.Volume * 1000);
                    // Set only for the units listed. Any other unit leaves base_price_information
                    // null, and the element is omitted.
                    var aendernGE = false;
                    switch (artikel.Grundpreis.Unit)
                    {
                        case Unit.Gramm:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "g";
                            aendernGE = true;
                            break;
                        case Unit.KiloGramm:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "kg";
                            aendernGE = true;
                            break;
                        case Unit.Meter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "m";
                            bLE = bLE * 1000;
                            aendernGE = true;
                            break;
                        case Unit.KubikMeter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "m3";
                            aendernGE = true;
                            break;
                        case Unit.Liter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "l";
                            aendernGE = true;
                            break;
                        case Unit.QuadratMeter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "squaremeter";
                            aendernGE = true;
                            break;
                        case Unit.ZentiMeter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "cm";
                            bLE = Convert.ToInt32(bLE / 10);
                            aendernGE = true;
                            break;
                        case Unit.Milliliter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "ml";
                            aendernGE = true;
                            break;
                        case Unit.MilliMeter:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "m";
                            aendernGE = true;
                            break;
                        case Unit.Millimeter_einfach:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "m";
                            bLE = Convert.ToInt32(bLE / 100);
                            aendernGE = true;
                            break;
                        case Unit.Stück:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "piece";
                            aendernGE = true;
                            break;
                        case Unit.Yard:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "yard";
                            aendernGE = true;
                            break;
                        case Unit.Oz:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "oz";
                            aendernGE = true;
                            break;
                        case Unit.Pfund:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "lbs";
                            aendernGE = true;
                            break;
                        case Unit.Floz:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "floz";
                            aendernGE = true;
                            break;
                        case Unit.Gal:
                            productObject.pricing_information.base_price_information = new base_price_unit();
                            productObject.pricing_information.base_price_information.unit = "gal";
                            aendernGE = true;
                            break;
                    }

                    // The quantity is written only after a unit has created
                    // base_price_information; without the flag this line would hit a null object.
                    if (aendernGE)
                        productObject.pricing_information.base_price_information.milli_units_per_item = bLE;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }

            // Loads image data, and sorts when SortImages is on, for the article and all its
            // variants, then marks them loaded so the work is not repeated. This runs after the
            // image list above was built from URLs, so it affects only the Artikel objects, not
            // the images sent in this upload.
            if (!artikel.PicturesLoaded)
            {
                ExceptionUtils.DoCatched(() =>
                {
                    // Each image, each variant and each list has its own DoCatched wrapper, so a
                    // failing image is handled on its own rather than ending the whole loop.
                    artikel.ArtikelBilder.ForEach((b) =>
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            TArtikelBildContent.LoadImageData(wawi, Shop, b, removeTransparency: re.RemoveTransparency);
                        });
                    });
                });
                ExceptionUtils.DoCatched(() =>
                {
                    artikel.VakoArtikel.ForEach((vakoArtikel) =>
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            vakoArtikel.ArtikelBilder.ForEach((b) =>
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    TArtikelBildContent.LoadImageData(wawi, Shop, b, removeTransparency: re.RemoveTransparency);
                                });
                            });
                        });
                        // Each variant is flagged as loaded even if some of its images failed
                        // inside their own wrappers.
                        vakoArtikel.PicturesLoaded = true;
                    });
                });

                if (appSettings.SortImages)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);
                    });
                    ExceptionUtils.DoCatched(() =>
                    {
                        artikel.VakoArtikel.ForEach((vakoArtikel) =>
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                vakoArtikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, vakoArtikel.ArtikelBilder, vakoArtikel);
                            });
                        });
                    });
                }

                artikel.PicturesLoaded = true;
            }

            //Bestand
            productObject.availability = Convert.ToInt32(Math.Floor(artikel.Lagerbestand > 1000 ? 1000 : artikel.Lagerbestand));
            // Stock is floored and capped at 1000 as in SetArtikelQuick, but here it is not raised
            // to 1; 2.5 gives 2. Every Specified flag must be true, or XmlSerializer leaves the
            // matching value out of the XML.
            productObject.availabilitySpecified = true;

            //sonstiges
            productObject.auto_renew_enabled = true;
            // Every upload asks for automatic renewal; the article data does not affect it.
            productObject.auto_renew_enabledSpecified = true;

            //Portalkategorie übergeben
            if (artikel.PortalId.HasContent() && TextUtils.IsDigitsOnly(artikel.PortalId))
                try
                {
                    // A digits-only PortalId becomes category_id. An overflowing value throws, is
                    // caught by the outer handler and leaves no category set.
                    productObject.category_id = Convert.ToInt32(artikel.PortalId);
                    productObject.category_idSpecified = true;

                    try
                    {
                        // The optional function attributes portal2 and zusatzportal can each
                        // supply an additional category. zusatzportal is applied second, so when
                        // both give a value the latter wins.
                        artikel.FunktionsAttribute.GetOption("portal2").ParseInt32().Apply((portalId2) =>
                        {
                            try
                            {
                                productObject.additional_category_id = portalId2;
                                productObject.additional_category_idSpecified = true;
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, Shop);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }

                    try
                    {
                        artikel.FunktionsAttribute.GetOption("zusatzportal").ParseInt32().Apply((portalId2) =>
                        {
                            try
                            {
                                productObject.additional_category_id = portalId2;
                                productObject.additional_category_idSpecified = true;
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, Shop);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }

            // The numeric remote id goes into the body only for Set, and only when ShopId is all
            // digits. An Add body carries just the sku.
            if (type == UploadType.Set && artikel.HasShopId && artikel.ShopId != null &&
                artikel.ShopId.HasContent() && TextUtils.IsDigitsOnly(artikel.ShopId))
            {
                try
                {
                    productObject.id = Convert.ToInt32(artikel.ShopId);
                    productObject.idSpecified = true;
                }
                catch
                {
                }
            }

            #region Attribute

            try
            {
                // Category attributes are looked up only when a category was set and the article
                // has attributes. That costs one GET per upload through GetAttributes. Titles and
                // values are compared trimmed and case-insensitively. Example: article attribute
                // "Material" = "Holz" matches category attribute "material" with value "holz" and
                // adds that value's id. First throws when nothing matches; that is logged at
                // verbose level and the attribute is skipped.
                var attrs = new List<additional_attribute>();
                if (productObject.category_idSpecified)
                {
                    var cID = productObject.category_id;
                    if (cID.ToString().HasContent())
                    {
                        var attrTemp = new List<category_attributesCategory_attribute>();
                        if (artikel.ArtikelAttribute != null && artikel.ArtikelAttribute.Count > 0)
                        {
                            cID = productObject.category_id;
                            attrTemp = GetAttributes(cID.ToString());
                            if (attrTemp != null && attrTemp.Count > 0)
                                if (artikel.ArtikelAttribute != null && artikel.ArtikelAttribute.Count > 0)
                                    foreach (var a in artikel.ArtikelAttribute)
                                    {
                                        category_attributesCategory_attribute catAttr = null;
                                        try
                                        {
                                            catAttr =
                                                attrTemp.First(pos =>
                                                    pos.title.ToLower().Trim().Equals(a.Titel.ToLower().Trim()));
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Verbose(ex);
                                        }

                                        if (catAttr != null)
                                        {
                                            category_attributesCategory_attributeValue catAttrVal = null;
                                            try
                                            {
                                                catAttrVal =
                                                    catAttr.value.First(
                                                        val => val.title.ToLower().Trim().Equals(a.Wert.ToLower().Trim()));
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Verbose(ex);
                                            }

                                            if (catAttrVal != null)
                                                attrs.Add(new additional_attribute
                                                {
                                                    id = Convert.ToInt32(catAttrVal.id)
                                                });
                                        }
                                    }
                        }
                    }
                }

                // The element is only set when at least one value matched; otherwise it stays null
                // and is left out.
                if (attrs.Count > 0)
                    productObject.additional_attributes = attrs.ToArray();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            // Buckets the delivery time into the codes this API expects. The ranges are 0–2 → 11,
            // 3–5 → 12, 6–9 → 13, 10–14 → 14, 15–21 → 15, and then one code per seven-day week
            // from 22 (21, 22, …, 26 for 57–63). Anything else, including negative values, gives
            // 27. Example: Lieferzeit 4 gives 12.
            try
            {
                //mailable in
                switch (artikel.Lieferzeit)
                {
                    case 0:
                    case 1:
                    case 2:
                        productObject.mailable_in = 11;
                        break;
                    case 3:
                    case 4:
                    case 5:
                        productObject.mailable_in = 12;
                        break;
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        productObject.mailable_in = 13;
                        break;
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                        productObject.mailable_in = 14;
                        break;
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                        productObject.mailable_in = 15;
                        break;
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                    case 28:
                        productObject.mailable_in = 21;
                        break;
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                    case 33:
                    case 34:
                    case 35:
                        productObject.mailable_in = 22;
                        break;
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                        productObject.mailable_in = 23;
                        break;
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                    case 47:
                    case 48:
                    case 49:
                        productObject.mailable_in = 24;
                        break;
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                    case 55:
                    case 56:
                        productObject.mailable_in = 25;
                        break;
                    case 57:
                    case 58:
                    case 59:
                    case 60:
                    case 61:
                    case 62:
                    case 63:
                        productObject.mailable_in = 26;
                        break;
                    default:
                        productObject.mailable_in = 27;
                        break;
                }

                productObject.mailable_inSpecified = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            // Color 1 is looked up in this order: color_1, colour_1, color1, colour1, color,
            // colour; the first non-empty value wins. The later lookups run even when
            // FunktionsAttribute is null, and the exception that follows is caught and logged.
            var color1 = string.Empty;
            if (artikel.FunktionsAttribute != null)
            {
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("color_1", out color1);
                    if (!color1.HasContent())
                    {
                        artikel.FunktionsAttribute.TryGetValue("colour_1", out color1);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            if (!color1.HasContent())
            {
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("color1", out color1);
                    if (!color1.HasContent())
                    {
                        artikel.FunktionsAttribute.TryGetValue("colour1", out color1);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            if (!color1.HasContent())
            {
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("color", out color1);
                    if (!color1.HasContent())
                    {
                        artikel.FunktionsAttribute.TryGetValue("colour", out color1);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }

            if (color1.HasContent())
            {
                // The found value is sent through GetHexColorCode, so known German names become
                // hex codes and other values pass through unchanged.
                productObject.color_1 = GetHexColorCode(color1);
            }

            // Color 2 uses the same lookup without the plain "color"/"colour" keys, so an article
            // with only "color" gets a first color and no second one.
            var color2 = string.Empty;
            if (artikel.FunktionsAttribute != null)
            {
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("color_2", out color2);
                    if (!color2.HasContent())
                    {
                        artikel.FunktionsAttribute.TryGetValue("colour_2", out color2);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            if (!color2.HasContent())
            {
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("color2", out color2);
                    if (!color2.HasContent())
                    {
                        artikel.FunktionsAttribute.TryGetValue("colour2", out color2);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }

            if (color2.HasContent())
            {
                productObject.color_2 = GetHexColorCode(color2);
            }

            // The shipping profile id can come straight from the function attribute versandprofil.
            // Otherwise the article's VersandKlasse is looked up in rd.VersandKlassenMapping to
            // get a profile name, and that name is resolved to an id through the cached profiles.
            var versandklasse = string.Empty;
            if (artikel.FunktionsAttribute != null)
                try
                {
                    artikel.FunktionsAttribute.TryGetValue("versandprofil", out versandklasse);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }

            if (!versandklasse.HasContent())
            {
                // Fills the name-to-id cache on first use; later calls return at once while the
                // cache is non-empty.
                fillVersandklassen();
                var shippingGroupName =
                    rd.VersandKlassenMapping.GetWithFallback(artikel.VersandKlasse, "");

                if (shippingGroupName.HasContent() && versandklassen.ContainsKey(shippingGroupName))
                    versandklasse = versandklassen[shippingGroupName];
            }


            // Without a profile the upload cannot proceed. The error goes to the caller's
            // callback, and null tells UploadArtikel not to add its generic error.
            if (!versandklasse.HasContent())
            {
                Log.Warning("Artikel hat keine Versandklasse zugeordnet und wird daher übersprungen: {0}", Shop, artikel.Name);
                onError(ItemError.Artikel.Allgemeines.ShippingGroupNotFound.ToList());
                return null;
            }

            // The profile must be a number, whether it came from versandprofil or from the cache;
            // a non-numeric value fails with ShippingGroupInvalid.
            if (!TextUtils.IsDigitsOnly(versandklasse))
            {
                Log.Warning("Artikel hat keine Versandklasse zugeordnet und wird daher übersprungen: {0}", Shop, artikel.Name);
                onError(ItemError.Artikel.Allgemeines.ShippingGroupInvalid.ToList());
                return null;
            }

            productObject.shipping_profile_id = Convert.ToInt32(versandklasse);
            productObject.shipping_profile_idSpecified = true;

            try
            {
                // Picks the first active category whose ShopId is all digits and differs from its
                // WawiId. AddKategorie reports the WawiId as shop id, so categories that only went
                // through it are skipped here. When usePortalKat is false, this whole step is left
                // out.
                if (usePortalKat && artikel.Kategorien != null)
                    foreach (var kategorie in artikel.Kategorien)
                        try
                        {
                            // Any exception for a single category, such as overflow in
                            // Convert.ToInt32, is swallowed and the next category is tried.
                            if (kategorie.Aktiv && kategorie.HasShopId && TextUtils.IsDigitsOnly(kategorie.ShopId) && Convert.ToInt32(kategorie.ShopId) != kategorie.WawiId)
                            {
                                productObject.shop_category_id = Convert.ToInt32(kategorie.ShopId);
                                productObject.shop_category_idSpecified = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            // The sku follows the same key rule as UploadArtikel, so the body's sku matches the id
            // used in the request path.
            var articleSku = artikel.WawiId.ToString();
            if (type == UploadType.Set && artikel.ShopId.HasContent())
            {
                var shopIdNumber = 0;
                try
                {
                    shopIdNumber = Convert.ToInt32(artikel.ShopId);
                }
                catch
                {
                }

                if (artikel.WawiId <= 0 || shopIdNumber < 0) articleSku = artikel.ShopId;
            }

            productObject.sku = articleSku;

            #endregion

            // Serializes the product with named namespaces into memory, then reloads the text as
            // an XmlDocument. If this throws, the exception is logged and the still-empty document
            // is returned, not null.
            try
            {
                //Objekt zu xml konvertieren

                var ns = new XmlSerializerNamespaces();
                // Maps the dawanda prefix to the product schema namespace and adds the xsi prefix
                // for the serializer's output.
                ns.Add("dawanda", "http://dawanda.com/api/resources/schemas/v1.1/Product");
                ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                var xsSubmit = new XmlSerializer(typeof(product));
                var memoryStream = new MemoryStream();
                var utf8 = new UTF8Encoding();
                // The parameterless UTF8Encoding writes no byte-order mark, so the decoded string
                // starts with the XML declaration that LoadXml expects.
                var xmlWriter = new XmlTextWriter(memoryStream, utf8);
                xsSubmit.Serialize(xmlWriter, productObject, ns);

                var textBytes = memoryStream.ToArray();
                xmlData.LoadXml(utf8.GetString(textBytes));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            return xmlData;
        }

        #endregion

        #region Bestellungen

        /// <summary>
        /// Fetches orders created since midnight N days ago, where N is re.BestellungZeitraum,
        /// filters them by status and maps each to a Bestellung. The mapping covers customer,
        /// invoice and shipping addresses, payment type and state, comments, discount codes, items
        /// and a surcharge line. An exception inside one order is logged and drops only that order.
        /// An exception outside the loop returns an empty list.
        /// </summary>
        public override List<Bestellung> Bestellungen
        {
            get
            {
                try
                {
                    var bestellungen = new List<Bestellung>();

                    var anzBestInTag = (int) re.BestellungZeitraum;
                    if (DEBUG) anzBestInTag = 7;
                    // The from parameter is the Unix time of today's midnight minus N days.
                    // Example: with N = 3 it is midnight three days before today, so today's
                    // orders and those of the last three days are returned.
                    var dateFrom = "?from=" + TimeUtils.DateTimeToUnix(System.DateTime.Today.AddDays(-anzBestInTag));

                    // True when the order-type setting is Angenommen; the filter below uses it to
                    // decide whether orders still in status "new" are imported.
                    var nurKaufBestellung = re.BestellungArt == Draderel.Common.Settings.ShopSettings.BestellungArtEnum.Angenommen;
                    var result = Request("GET", "orders" + dateFrom, null);
                    var orders = new List<ordersOrder>();
                    if (result.Success)
                    {
                        // Items may hold more than one element type, so only ordersOrder entries
                        // are kept. A failed request leaves the list empty and the property
                        // returns no orders.
                        var allOrders = result.Convert<Draderel.Marketplace.DaWanda.Schema.orders>(Shop);
                        if (allOrders.Items != null)
                            foreach (var item in allOrders.Items)
                                try
                                {
                                    var order = item as ordersOrder;

                                    if (order != null)
                                        orders.Add(order);
                                }
                                catch
                                {
                                }
                    }


                    foreach (var aBest in orders)
                        try
                        {
                            //nicht bestätigt ignorieren
                            if (!DEBUG && !nurKaufBestellung && aBest.order_status.status.Equals("new"))
                                continue;

                            // With the Angenommen setting, "new" orders pass the first check; with
                            // any other setting they were skipped above. Either way, only "new",
                            // "confirmed" and "marked_as_paid" reach the mapping.
                            if (!DEBUG && !aBest.order_status.status.Equals("new") &&
                                !aBest.order_status.status.Equals("confirmed") &&
                                !aBest.order_status.status.Equals("marked_as_paid"))
                                continue;

                            try
                            {
                                // With ExcluseNotConfirmedOrdersWithComment on, an order still in
                                // status "new" is skipped when any comment has a body, so the
                                // buyer's message can be handled before import.
                                var dwCfg = re.To<DaWandaShopSettings>();
                                if (!DEBUG && dwCfg.ExcluseNotConfirmedOrdersWithComment && aBest.order_status.status.Equals("new") && aBest.comments != null)
                                {
                                    if (aBest.comments.Any(Bemerkung => Bemerkung.body.HasContent()))
                                    {
                                        Log.ReleaseVerbose("Bestellung übersprungen, weil Kommentar vorhanden war, aber Bestellung noch nicht bestätigt wurde.");
                                        continue;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex, Shop);
                            }

                            var xbestellung = new Bestellung();

                            // "marked_as_paid" confirms the order and sets Paid only when
                            // ZahlungUebernehmen is on. Unknown statuses are treated as confirmed.
                            switch (aBest.order_status.status)
                            {
                                case "new":
                                    xbestellung.BestellStatus = Status.NichtBestaetigt;
                                    break;
                                case "confirmed":
                                    xbestellung.BestellStatus = Status.Bestaetigt;
                                    break;
                                case "marked_as_paid":
                                    if (re.ZahlungUebernehmen)
                                        xbestellung.Paid = true;
                                    xbestellung.BestellStatus = Status.Bestaetigt;
                                    break;
                                default:
                                    xbestellung.BestellStatus = Status.Bestaetigt;
                                    break;
                            }

                            // A positive paid timestamp confirms the order and, with
                            // ZahlungUebernehmen, marks it paid whatever the status string said.
                            if (aBest.order_status.marked_as_paid_at > 0)
                            {
                                if (re.ZahlungUebernehmen)
                                    xbestellung.Paid = true;
                                xbestellung.BestellStatus = Status.Bestaetigt;
                            }

                            xbestellung.Shop = Shop.Convert();
                            xbestellung.ShopId = aBest.id;
                            // created_at holds Unix seconds; Convert.ToInt32 throws for values
                            // beyond Int32, which drops the order through the per-order catch.
                            xbestellung.Bestelldatum = TimeUtils.UnixToDateTime(Convert.ToInt32(aBest.created_at));
                            // The cast to decimal comes before the division, so cents keep their
                            // fraction: 2599 gives 25.99 rather than 25.
                            xbestellung.Gesamtkosten = (decimal) aBest.cents_total / 100;
                            xbestellung.Versandkosten = (decimal) aBest.cents_total_shipping / 100;
                            xbestellung.Waehrung = WaehrungsUtil.MapFromIso(aBest.currency);

                            // Any gender other than "male", including an empty string, becomes
                            // female. A null gender throws, and the per-order catch logs it and
                            // skips the order.
                            xbestellung.Kunde = new Kunde
                            {
                                Geschlecht =
                                    aBest.gender.Equals("male") ? Geschlecht.Männlich : Geschlecht.Weiblich,
                                Kundennummer = $"{aBest.username} ({aBest.user_id})"
                            };
                            xbestellung.Kunde.Benutzername = aBest.username;

                            // The API sends street and house number in one field; the helper's
                            // result is read by the keys Straße and Hausnummer.
                            var streetNumber = AddressUtils.trenneStrasseHausnummer(aBest.invoice_address.street);
                            xbestellung.Kunde.Adresse = new Adresse
                            {
                                Straße = streetNumber["Straße"],
                                Hausnummer = streetNumber["Hausnummer"],
                                Ort = aBest.invoice_address.city,
                                Land = Land.GetLandFromIso(aBest.invoice_address.country),
                                Anmerkung = aBest.invoice_address.line2,
                                PLZ = aBest.invoice_address.zip
                            };
                            // A missing invoice email becomes "nomail_" followed by the current
                            // timestamp. An address containing '|' or ';' is replaced by a
                            // placeholder built from its MD5 hash, so the stored Email field never
                            // holds those separators.
                            var email = aBest.invoice_address.email ?? $"nomail_{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}";
                            if (email.Contains('|') || email.Contains(';'))
                            {
                                email = $"{HashUtils.CalculateMd5Hash(email)}@dawanda.nomail.com";
                            }
                            xbestellung.Kunde.Email = email;
                            // Keeps the address exactly as received, or the literal text "null"
                            // when absent, alongside the possibly replaced Email.
                            xbestellung.MailReOriginal = aBest.invoice_address.email ?? "null";
                            xbestellung.Kunde.Vorname = aBest.invoice_address.firstname;
                            xbestellung.Kunde.Nachname = aBest.invoice_address.lastname;
                            xbestellung.Kunde.Firma = aBest.invoice_address.company;

                            if (aBest.shipping_address != null)
                            {
                                xbestellung.Lieferanschrift = new Anschrift();
                                var shippingStreetNumber =
                                    AddressUtils.trenneStrasseHausnummer(aBest.shipping_address.street);
                                xbestellung.Lieferanschrift.Adresse = new Adresse
                                {
                                    Straße = shippingStreetNumber["Straße"],
                                    Hausnummer = shippingStreetNumber["Hausnummer"],
                                    Ort = aBest.shipping_address.city,
                                    Land = Land.GetLandFromIso(aBest.shipping_address.country),
                                    Anmerkung = aBest.shipping_address.line2,
                                    PLZ = aBest.shipping_address.zip
                                };
                                // The delivery address gets the same placeholder rules for a
                                // missing or separator-containing email.
                                var shippingEmail = aBest.shipping_address.email ?? $"nomail_{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}";
                                if (shippingEmail.Contains('|') || shippingEmail.Contains(';'))
                                {
                                    shippingEmail = $"{HashUtils.CalculateMd5Hash(email)}@dawanda.nomail.com";
                                }
                                xbestellung.Lieferanschrift.Email = shippingEmail;
                                xbestellung.MailLiOriginal = aBest.shipping_address.email ?? "null";
                                xbestellung.Lieferanschrift.Vorname = aBest.shipping_address.firstname;
                                xbestellung.Lieferanschrift.Nachname = aBest.shipping_address.lastname;
                                xbestellung.Lieferanschrift.Firma = aBest.shipping_address.company;
                            }

                            // The payment type comes from the first payment_info entry's method
                            // id. A missing or empty payment_info gives 0, which maps to
                            // Unbekannt.
                            switch (aBest.payment_info != null && aBest.payment_info.Length > 0 ? aBest.payment_info[0].payment_method_id : 0)
                            {
                                case 1:
                                    xbestellung.Zahlungsart = Zahlungsart.Nachnahme;
                                    break;
                                case 2:
                                    xbestellung.Zahlungsart = Zahlungsart.Barzahlung;
                                    break;
                                case 3:
                                    xbestellung.Zahlungsart = Zahlungsart.PayPal;
                                    break;
                                case 4:
                                    xbestellung.Zahlungsart = Zahlungsart.Vorkasse;
                                    break;
                                case 6:
                                    xbestellung.Zahlungsart = Zahlungsart.Ueberweisung;

                                    // For bank transfer with ZahlungUebernehmen on, the order
                                    // counts as paid when no paid amount is given, or when
                                    // paid_cents reaches the total in cents minus one. Example:
                                    // total 25.99 gives a limit of 2598. Paid 2598 marks the order
                                    // paid; paid 2000 records a partial payment of 20.00.
                                    if (this.re.ZahlungUebernehmen)
                                    {
                                        if (!aBest.payment_info[0].paid_centsSpecified)
                                        {
                                            xbestellung.Paid = true;
                                        }
                                        else
                                        {
                                            if (aBest.payment_info[0].paid_cents >= (xbestellung.Gesamtkosten * 100) - 1) xbestellung.Paid = true;
                                            else
                                            {
                                                xbestellung.Paid = false;
                                                try
                                                {
                                                    xbestellung.TeilPaid = true;
                                                    xbestellung.TeilPaidWert = Convert.ToDecimal(aBest.payment_info[0].paid_cents) / 100;
                                                }
                                                catch { }
                                            }
                                        }
                                    }

                                    break;
                                case 10:
                                    xbestellung.Zahlungsart = Zahlungsart.Kreditkartenzahlung;
                                    xbestellung.ZahlungsartIstKreditkarte = true;
                                    break;
                                case 14:
                                    xbestellung.Zahlungsart = Zahlungsart.Sofortueberweisung;
                                    break;
                                case 18:
                                    xbestellung.Zahlungsart = Zahlungsart.SofortTransfer;
                                    break;
                                case 22:
                                    xbestellung.Zahlungsart = Zahlungsart.eBayZahlung;
                                    break;
                                case 26:
                                    xbestellung.Zahlungsart = Zahlungsart.EBaySammellieferung;
                                    break;
                                case 30:
                                    xbestellung.Zahlungsart = Zahlungsart.EBayAbzahlung;
                                    break;
                                case 31:
                                    xbestellung.Zahlungsart = Zahlungsart.Click_and_Collect;
                                    break;
                                case 35:
                                    xbestellung.Zahlungsart = Zahlungsart.Android_Pay;
                                    break;
                                case 39:
                                    xbestellung.Zahlungsart = Zahlungsart.Apple_Pay;
                                    xbestellung.ZahlungsartIstKreditkarte = true;
                                    break;
                                case 43:
                                    xbestellung.Zahlungsart = Zahlungsart.Amazon_Payment_APA;
                                    break;
                                case 51:
                                    xbestellung.Zahlungsart = Zahlungsart.Bankeinzug;
                                    break;
                                case 55:
                                    xbestellung.Zahlungsart = Zahlungsart.BillPay;
                                    break;
                                default:
                                    xbestellung.Zahlungsart = Zahlungsart.Unbekannt;
                                    break;
                            }

                            // The customer remark collects the PayPal email, when present, and
                            // every comment as "user (date time):" plus its body. Blocks are
                            // separated by a line of dashes.
                            var paypalMail = string.Empty;
                            if (xbestellung.Zahlungsart == Zahlungsart.PayPal &&
                                aBest.payment_info != null &&
                                aBest.payment_info.Length > 0 &&
                                aBest.payment_info[0].paypal_email.HasContent())
                                paypalMail = "PayPal E-Mail: " + aBest.payment_info[0].paypal_email;
                            if (aBest.comments != null)
                                foreach (var comment in aBest.comments)
                                {
                                    if (paypalMail.HasContent()) paypalMail += "\r\n\r\n-----\r\n\r\n";
                                    paypalMail +=
                                        $"{comment.username} ({string.Format("{0:dd.MM.yyyy HH:mm:ss}", TimeUtils.UnixToDateTime(comment.created_at))}): \r\n";
                                    paypalMail += comment.body;
                                }

                            if (paypalMail.HasContent())
                                xbestellung.Kundenbemerkung = paypalMail;

                            // Discount amounts arrive in cents and are converted per code; the
                            // code's type text is kept as the remark.
                            if (aBest.seller_discount_codes != null)
                                foreach (var gScheine in aBest.seller_discount_codes)
                                {
                                    var gutschein = new Gutschein()
                                    {
                                        Code = gScheine.code,
                                        Rabatt = (decimal) gScheine.discount_amount / 100,
                                        Bemerkung = gScheine.type
                                    };

                                    xbestellung.Gutscheine.Add(gutschein);
                                }

                            // One Artikel per order item; prices are in cents. Example: cents 1250
                            // with quantity 2 gives Preis 12.50 and GesamtPreis 25.00.
                            foreach (var bestPos in aBest.order_items)
                            {
                                var artikel = new Artikel()
                                {
                                    ShopId = bestPos.sku,
                                    Name = bestPos.product_title,
                                    Menge = bestPos.quantity,
                                    Preis = (decimal) bestPos.cents / 100,
                                    GesamtPreis = (decimal) bestPos.cents / 100 * bestPos.quantity
                                };

                                try
                                {
                                    // WawiId comes from product_id if it converts. Otherwise it
                                    // comes from the sku with its "dawanda-" prefix removed. If
                                    // both fail, the default value is kept.
                                    artikel.WawiId = Convert.ToInt64(bestPos.product_id);
                                }
                                catch
                                {
                                    try
                                    {
                                        artikel.WawiId = Convert.ToInt64(bestPos.sku.Replace("dawanda-", ""));
                                    }
                                    catch
                                    {
                                    }
                                }

                                // A variation match by ShopId and parent is tried first and
                                // attached as a VakoArtikel. Then the plain article lookup is
                                // tried. If neither matches, product_id becomes the article number
                                // so the item stays identifiable.
                                var vakoArtikel = new VakoArtikel(artikel, this.re.InheritAttributeToParent);
                                vakoArtikel.ShopId = artikel.ShopId;

                                if (UVariant.UpdateFromShopIdAndParent(unicorn, Shop, vakoArtikel)) artikel.VakoArtikel.Add(vakoArtikel);
                                else if (!UArtikel.UpdateFromShopId(unicorn, Shop, artikel))
                                {
                                    artikel.ArtikelNummer = bestPos.product_id;
                                }

                                xbestellung.Artikel.Add(artikel);
                            }

                            // A positive adjustment becomes an extra "Aufpreis" line with empty
                            // ShopId and WawiId -1. Zero and negative adjustments add no line.
                            if (aBest.adjustment_centsSpecified && aBest.adjustment_cents > 0)
                            {
                                var aufpreisArtikel = new Artikel()
                                {
                                    ShopId = "",
                                    Name = "Aufpreis",
                                    Menge = 1,
                                    Preis = (decimal) aBest.adjustment_cents / 100,
                                    GesamtPreis = (decimal) aBest.adjustment_cents / 100,
                                    WawiId = -1
                                };
                                xbestellung.Artikel.Add(aufpreisArtikel);
                            }

                            bestellungen.Add(xbestellung);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }

                    return bestellungen;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                    return new List<Bestellung>();
                }
            }
        }

        /// <summary>
        /// Marks a remote order paid by sending an order update whose only field is the current
        /// time as marked_as_paid_at. The serialized root element UpdateOrder is renamed to "order"
        /// by Post's text replacement before sending.
        /// </summary>
        public override void SetBezahlt(BestellungsInfo info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var xmlData = new XmlDocument();

            var updateOrder = new UpdateOrder()
            {
                order_status = new Order_status()
                {
                    marked_as_paid_atSpecified = true,
                    marked_as_paid_at = TimeUtils.DateTimeToUnix(DateTime.Now)
                }
            };

            //Objekt zu xml konvertieren
            var ns = new XmlSerializerNamespaces();
            // The order schema namespace is bound to the dawanda prefix for the update body.
            ns.Add("dawanda", "http://dawanda.com/api/resources/schemas/Order");

            var xsSubmit = new XmlSerializer(updateOrder.GetType());
            var memoryStream = new MemoryStream();
            var utf8 = new UTF8Encoding();
            var xmlWriter = new XmlTextWriter(memoryStream, utf8);
            xsSubmit.Serialize(xmlWriter, updateOrder, ns);

            var textBytes = memoryStream.ToArray();
            xmlData.LoadXml(utf8.GetString(textBytes));

            // ShopId is the remote order id that Bestellungen stored from the order's id.
            var result = Request("PUT", "orders/" + info.Bestellung.ShopId, xmlData);
            if (result.Success)
            {
                onSuccess(null);
            }
            else
            {
                onError(MapError(result.Message).ToList());
            }
        }

        /// <summary>
        /// Reports shipment with the current time as sent_at, plus a tracking message when
        /// possible. If no delivery note has any shipping info, nothing is sent and neither
        /// callback is raised.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            if (HasOne(info))
            {
                var xmlData = new XmlDocument();

                var msg = string.Empty;
                var updateOrder = new UpdateOrder()
                {
                    order_status = new Order_status()
                    {
                        sent_atSpecified = true,
                        sent_at = TimeUtils.DateTimeToUnix(DateTime.Now)
                    }
                };

                try
                {
                    // Only the first shipping info of the first delivery note is used. If that
                    // note has none, the index throws, the outer catch logs it, and the update is
                    // sent without a message.
                    var versandInfo = info.LieferscheinVersandInfos[0].VersandInfos[0];
                    try
                    {
                        var dienstleister = versandInfo.TryMapVersandDienstleister();

                        // The message is built only when the carrier maps to a known provider and
                        // a tracking number exists; otherwise only sent_at is sent.
                        if (dienstleister != VersandDienstleister.SonstigerDienstleister && versandInfo.TrackingNummer.HasContent())
                        {
                            msg +=
                                $"Hallo{(info.Bestellung.Kunde.Vorname.HasContent() ? " " + info.Bestellung.Kunde.Vorname : "")}," +
                                Environment.NewLine;
                            msg +=
                                $"wir haben deine Bestellung heute erfolgreich mit {dienstleister} versendet!" +
                                Environment.NewLine;
                            msg +=
                                $"Du kannst die Lieferung mit nachfolgender Sendungsnummer verfolgen: {versandInfo.TrackingNummer}" +
                                Environment.NewLine;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, Shop);
                    }

                    // The trailing line break is trimmed before the text becomes sent_message.
                    if (msg.Trim().HasContent())
                    {
                        updateOrder.order_status.sent_message = msg.Trim();
                        updateOrder.order_status.sent_messageSpecified = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }

                //Objekt zu xml konvertieren
                var ns = new XmlSerializerNamespaces();
                ns.Add("dawanda", "http://dawanda.com/api/resources/schemas/Order");

                var xsSubmit = new XmlSerializer(updateOrder.GetType());
                var memoryStream = new MemoryStream();
                var utf8 = new UTF8Encoding();
                var xmlWriter = new XmlTextWriter(memoryStream, utf8);
                xsSubmit.Serialize(xmlWriter, updateOrder, ns);

                var textBytes = memoryStream.ToArray();
                xmlData.LoadXml(utf8.GetString(textBytes));

                var result = Request("PUT", "orders/" + info.Bestellung.ShopId, xmlData);
                if (result.Success)
                {
                    onSuccess(null);
                }
                else
                {
                    onError(MapError(result.Message).ToList());
                }
            }
        }

        /// <summary>
        /// Posts a fixed 5 rating with the given text, after umlauts are converted and angle
        /// brackets removed. Answers mentioning "already", "bereits", "nur" or "only" count as
        /// success, so a rating that exists already or is not allowed again does not show up as an
        /// error.
        /// </summary>
        public override void SetFeedback(Bestellung bestellung, string feedback, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var xmlData = new XmlDocument();

            var rating = new order_rating()
            {
                rating = "5",
                comment = TextUtils.ConvertUmlaute(feedback).Replace(">", "").Replace("<", "")
            };

            //Objekt zu xml konvertieren
            var ns = new XmlSerializerNamespaces();
            ns.Add("dawanda", "http://dawanda.com/api/resources/schemas/Order");

            var xsSubmit = new XmlSerializer(rating.GetType());
            var memoryStream = new MemoryStream();
            var utf8 = new UTF8Encoding();
            var xmlWriter = new XmlTextWriter(memoryStream, utf8);
            xsSubmit.Serialize(xmlWriter, rating, ns);

            var textBytes = memoryStream.ToArray();
            xmlData.LoadXml(utf8.GetString(textBytes));

            var result = Request("POST", "orders/" + bestellung.ShopId + "/rating", xmlData);
            if (result.Success)
            {
                onSuccess(null);
            }
            else
            {
                if (result.Message.HasContent())
                {
                    if (result.Message.ToLower().Contains("already") || result.Message.ToLower().Contains("bereits") ||
                        result.Message.ToLower().Contains("nur") || result.Message.ToLower().Contains("only"))
                    {
                        onSuccess(null);
                    }
                    else
                    {
                        onError(MapError(result.Message).ToList());
                    }
                }
                else
                {
                    onError(MapError(result.Message).ToList());
                }
            }
        }

        /// <summary>
        /// True when any delivery note carries at least one shipping info entry.
        /// </summary>
        private static bool HasOne(BestellVersandInfo info)
        {
            return info.LieferscheinVersandInfos.Any(
                lieferscheinVersandInfo => lieferscheinVersandInfo.VersandInfos.Count > 0);
        }

        #endregion

        #region Kategorien

        /// <summary>
        /// Nothing is created remotely; the wawi id is reported as the shop id. BuildArtikelXml
        /// later skips categories whose ShopId still equals their WawiId.
        /// </summary>
        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            onSuccess(kategorie.WawiId.ToString());
        }

        /// <summary>
        /// Returns null when the request fails or the answer cannot be converted.
        /// </summary>
        public shop_categories GetShopCategories()
        {
            var response = Request("GET", "shop_categories", null);
            shop_categories c = null;
            if (response.Success)
            {
                c = response.Convert<shop_categories>(Shop);
            }

            return c;
        }

        /// <summary>
        /// Returns an empty list on a failed request, a failed conversion or any exception, so
        /// callers can test Count without checking for null. BuildArtikelXml calls it once per
        /// uploaded article.
        /// </summary>
        public List<category_attributesCategory_attribute> GetAttributes(string categoryId)
        {
            var returnList = new List<category_attributesCategory_attribute>();
            try
            {
                var response = Request("GET", $"categories/{categoryId}/attributes", null);
                if (response.Success)
                {
                    var cats = response.Convert<category_attributes>(Shop);
                    if (cats != null)
                        foreach (var cat in cats.Items)
                            returnList.Add(cat);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }

            return returnList;
        }

        /// <summary>
        /// Fills the name-to-id cache once. A failed request leaves it empty, so the next caller
        /// tries again. A duplicate profile name makes Dictionary.Add throw inside the try, which
        /// keeps the profiles added so far and drops the rest.
        /// </summary>
        private void fillVersandklassen()
        {
            if (versandklassen == null)
            {
                return;
            }

            if (versandklassen.Count > 0)
            {
                return;
            }
            var response = Request("GET", "shipping_profiles", null);
            if (response.Success)
            {
                try
                {
                    var sProfiles = response.Convert<shipping_profiles>(Shop);
                    if (sProfiles != null)
                        foreach (var sClass in sProfiles.Items)
                            versandklassen.Add(sClass.name, sClass.id);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the cached profile names sorted alphabetically, fetching them first if the cache
        /// is empty.
        /// </summary>
        public override List<string> VersandKlassen
        {
            get
            {
                fillVersandklassen();
                var versand = new List<string>();
                foreach (var sClass in versandklassen)
                    versand.Add(sClass.Key);

                return versand.OrderBy(q => q).ToList();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Routes POST, PUT and DELETE to Post and everything else to HttpUtils.Get with both auth
        /// headers. For successful write calls it removes line breaks and renames the answer's
        /// product and order root elements, before callers Convert the body. GET bodies are
        /// returned unchanged.
        /// </summary>
        private RequestResult Request(string method, string action, XmlDocument parameters)
        {
            RequestResult result;
            if (method.ToUpper().Equals("POST") || method.ToUpper().Equals("PUT") || method.ToUpper().Equals("DELETE"))
            {
                result = Post(method, APIURL + action, parameters);
                if (result.Success && result.Message.HasContent())
                {
                    // Renaming "<product " and "<order " to the Answer names happens only on
                    // successful write answers; a Convert call on such a body receives the renamed
                    // element.
                    result.Message = result.Message.Replace("\r", "").Replace("\n", "");
                    result.Message = result.Message.Replace("<product ", "<productAnswer ");
                    result.Message = result.Message.Replace("<order ", "<orderAnswer ");
                }
            }
            else
            {
                try
                {
                    result = new RequestResult(HttpUtils.Get(APIURL + action, Encoding.UTF8,
                        new Dictionary<string, string>()
                        {
                            {"X-Dawanda-Provider-Auth", providerKey},
                            {"X-Dawanda-Auth", apiKey}
                        }, true), true);
                }
                catch (WebException ex)
                {
                    // Same status-to-message mapping as in GetArtikel: 401 and 404 get short
                    // texts, and other statuses leave the message empty.
                    var errMsg = string.Empty;
                    using (var errorResponse = ex.Response as HttpWebResponse)
                    if (errorResponse != null)
                        switch (errorResponse.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                                errMsg = "Api key wrong or unauthorized";
                                break;
                            case HttpStatusCode.NotFound:
                                errMsg = "Method not found";
                                break;
                        }

                    result = new RequestResult(errMsg, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one write request with an XML body and returns the response text as a
        /// RequestResult. For an HTTP error, the error body is returned, or the message from its
        /// parsed response. A PUT with an empty body answered by 204 returns success with empty
        /// text. The outer try has no catch, so exceptions from creating the request or writing the
        /// body leave this method after the finally block has run.
        /// </summary>
        private RequestResult Post(string method, string url, XmlDocument parameters)
        {
            // These are process-wide static settings, so each call resets them for every HTTP
            // connection the process makes, not only for this API.
            ServicePointManager.Expect100Continue = ApiRequest.Expect100Continue;
            ServicePointManager.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
            ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;

            var postData = string.Empty;
            // A null or empty document gives an empty body, which is how SetArtikelQuick sends its
            // availability PUT.
            if (parameters != null && parameters.OuterXml.HasContent()) postData = parameters.OuterXml;

            // Plain text replacement: the serialized UpdateOrder root becomes "order" for
            // SetBezahlt and SetVersendet. Every other occurrence of the text in the body is
            // replaced as well.
            postData = postData.Replace("UpdateOrder", "order");

            Stream dataStream = null;
            WebResponse response = null;
            HttpWebRequest request = null;
            StreamReader reader = null;
            Stream responseStream = null;
            RequestResult result = null;

            try
            {
                // Create a request using a URL that can receive a post. 
                request = (HttpWebRequest)WebRequest.Create(url);
                // Set the Method property of the request to POST.
                request.Method = method.ToUpper();
                // Create POST data and convert it to a byte array.
                var byteArray = Encoding.UTF8.GetBytes(postData);
                // Set the ContentType property of the WebRequest.
                request.ContentType = "text/xml; charset=UTF-8";
                // The same two auth headers that the GET path passes to HttpUtils.Get.
                request.Headers.Add("X-Dawanda-Auth", this.apiKey);
                request.Headers.Add("X-Dawanda-Provider-Auth", providerKey);
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;
                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = ApiRequest.Timeout;
                request.ServicePoint.Expect100Continue = Draderel.Utils.ApiRequest.Expect100Continue;
                request.ServicePoint.UseNagleAlgorithm = Draderel.Utils.ApiRequest.UseNagleAlgorithm;
                request.ServicePoint.ConnectionLimit = Draderel.Utils.ApiRequest.ParallelConnectionLimit;
                request.ServicePoint.ConnectionLeaseTimeout = Draderel.Utils.ApiRequest.Timeout;
                request.ServicePoint.MaxIdleTime = Draderel.Utils.ApiRequest.Timeout;
                // Get the request stream.
                dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();

                var text = string.Empty;
                try
                {
                    // Get the response.
                    response = request.GetResponse();
                    // Only a PUT without a body takes this shortcut, and only when the answer is
                    // 204. The return still runs the finally block below, which closes the
                    // response.
                    if (request.Method.Equals("PUT") && !postData.HasContent())
                    {
                        var re = response as HttpWebResponse;
                        if (re != null && re.StatusCode == HttpStatusCode.NoContent)
                        {
                            return new RequestResult(text, true);
                        }
                    }
                    // Get the stream containing content returned by the server.
                    dataStream = response.GetResponseStream();
                    // Open the stream using a StreamReader for easy access.
                    reader = new StreamReader(dataStream);
                    // Read the content.
                    text = reader.ReadToEnd();
                    // Clean up the streams.
                    reader.Close();
                    response.Close();
                    response = null;

                    result = new RequestResult(text, true);
                }
                catch (WebException wex)
                {
                    // A `WebException` without an HTTP response, such as a timeout or DNS failure,
                    // yields a failed result carrying the exception message.
                    var resp = wex.Response as HttpWebResponse;
                    if (resp == null)
                    {
                        result = new RequestResult(wex.Message, false);
                    }
                    else
                    {
                        var errorText = wex.Message;
                        try
                        {
                            reader = new StreamReader(resp.GetResponseStream());
                            errorText = reader.ReadToEnd();
                            reader.Close();

                            // If the error body parses as the schema response and has a message,
                            // only that message is kept. A parse failure logs the raw text and
                            // returns it unchanged.
                            errorText = XmlUtils.Deserialize<Draderel.Marketplace.DaWanda.Schema.response>(errorText).message ?? errorText;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                            Log.Warning(errorText, Shop);
                        }

                        result = new RequestResult(errorText, false);
                        // Logs the error together with the body that was sent, and then, inside
                        // the guarded call, the serialized parameters.
                        Log.Warning("Error in DaWanda Request while receiving answer for " + method + " \n" + errorText +
                                           "\r\n\r\nOriginal Request:" + postData, Shop);
                        ExceptionUtils.DoCatched(() =>
                        {
                            Log.Warning(DebugUtils.SerializeObject(parameters), Shop);
                        }, throwUp: false, logLevel: Log.LogLevel.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure while reading the response becomes a failed result
                    // carrying the exception message.
                    result = new RequestResult(ex.Message, false);
                    Log.Warning("Error in DaWanda Request while receiving answer for " + method + " \n" + ex.Message +
                                       "\r\n\r\nOriginal Request:" + postData, Shop);
                    ExceptionUtils.DoCatched(() =>
                    {
                        Log.Warning(DebugUtils.SerializeObject(parameters), Shop);
                    }, throwUp: false, logLevel: Log.LogLevel.Warning);
                }

                // Each cleanup step runs through DoCatched with throwUp false, so a failing Close
                // or Dispose is logged and cannot replace the result computed above.
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream.Dispose(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (responseStream != null) ExceptionUtils.DoCatched(() => responseStream = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (request != null) ExceptionUtils.DoCatched(() => request = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (response != null) ExceptionUtils.DoCatched(() => response.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (response != null) ExceptionUtils.DoCatched(() => response = null, throwUp: false, logLevel: Log.LogLevel.Warning);
            }
            finally
            {
                // Repeats the cleanup for paths that skip the steps above: the early 204 return,
                // and exceptions thrown before the inner try.
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader.Dispose(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (reader != null) ExceptionUtils.DoCatched(() => reader = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream.Dispose(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (dataStream != null) ExceptionUtils.DoCatched(() => dataStream = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (request != null) ExceptionUtils.DoCatched(() => request = null, throwUp: false, logLevel: Log.LogLevel.Warning);

                if (response != null) ExceptionUtils.DoCatched(() => response.Close(), throwUp: false, logLevel: Log.LogLevel.Warning);
                if (response != null) ExceptionUtils.DoCatched(() => response = null, throwUp: false, logLevel: Log.LogLevel.Warning);
            }

            return result;
        }

        /// <summary>
        /// Returns false for missing settings or access data; otherwise the check is delegated to
        /// the key-based overload, which also stores the key.
        /// </summary>
        public override bool ValidateCredentials(ShopSettings shopSettings)
        {
            if (shopSettings == null)
                return false;

            var config = shopSettings.Access.To<DaWandaAccess>();
            if (config == null)
                return false;

            if (!this.ValidateCredentials(config.ApiKey))
                return false;

            return true;
        }

        /// <summary>
        /// Stores param1 as the active API key whatever the outcome, then probes it with an orders
        /// request for the last day. Only a failure whose message contains "unauthorized" returns
        /// false. Example: a 401 is mapped by Request to "Api key wrong or unauthorized" and gives
        /// false. A network failure or a 404 still returns true.
        /// </summary>
        public override bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null, dynamic param4 = null)
        {
            if (!TextUtils.HasContent(param1))
                return false;

            this.apiKey = param1.ToString();

            var flag = true;

            //test api key
            var datetimestaempel = "?from=" + TimeUtils.DateTimeToUnix(System.DateTime.Today.AddDays(-1));
            var result = Request("GET", "orders" + datetimestaempel, null);
            if (!result.Success && result.Message.ToLower().Contains("unauthorized"))
            {
                flag = false;
            }

            return flag;
        }

        #endregion

        /// <summary>
        /// The only base field this connector requires is stock.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>()
            {
                ArtikelBaseFields.Lagerbestand
            };
        }

        /// <summary>
        /// The only article field required is the article number.
        /// </summary>
        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>()
            {
                ArtikelFields.Artikelnummer
            };
        }

        /// <summary>
        /// No category fields are required.
        /// </summary>
        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>()
            {
            };
        }

        /// <summary>
        /// Turns an API error text into an ItemError by case-insensitive substring tests, where the
        /// first match wins. Example: "title is too short (minlength 3)" gives ArticleHasNoName. A
        /// text matching no rule becomes a generic error that embeds the original message; an empty
        /// or null text gets its own generic error.
        /// </summary>
        private ItemError MapError(string msg)
        {
            if (!msg.HasContent())
                return new ItemError("Unknown Upload Error (empty message)", false);

            if (msg.ToLower().Contains("title") && msg.ToLower().Contains("minlength"))
                return ItemError.Artikel.Allgemeines.ArticleHasNoName;
            if (msg.ToLower().Contains("description") && msg.ToLower().Contains("minlength"))
                return ItemError.Artikel.Allgemeines.ArticleHasNoDescription;
            if (msg.ToLower().Contains("app") && msg.ToLower().Contains("not allowed"))
                return ItemError.Sonstiges.Authentifizierung.ApiKeyHasntRights;
            if (msg.ToLower().Contains("sku") && msg.ToLower().Contains("existiert bereits"))
                return ItemError.Artikel.Allgemeines.ArtNoIsNotUnique;
            if (msg.ToLower().Contains("shop category") && msg.ToLower().Contains("doesnt_belong_to_the_user"))
                return ItemError.Kategorien.CategoryIdInvalid;
            if (msg.ToLower().Contains("nicht gefunden"))
                return ItemError.Artikel.Allgemeines.ArticleNotFound;
            if (msg.ToLower().Contains("not found"))
                return ItemError.Artikel.Allgemeines.ArticleNotFound;

            return new ItemError(string.Format("Unknown Upload Error ({0})", msg ?? string.Empty), false);
        }
    }
}
