/*
 * Fills in missing per-language texts of an article by machine translation and writes the new
 * texts back to the Wawi database. Apply loops over every non-default language and calls the two
 * TranslateMissingTexts overloads for names, descriptions, short descriptions, attributes and
 * variation properties. Each overload calls Translate, which looks up a cache keyed by a
 * source-text hash and target language before it posts to the translation endpoint. Error
 * responses go through MapError and the Handle pair, and can switch the feature off or pause it by
 * changing shopSettings. StoreTextsInWawi runs after the loop and only when something changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Addon.Translator
{
    /// <summary>
    /// Translation connector for one shop, which works on an Artikel in place and persists results
    /// through the wawi connector passed to Apply.
    /// </summary>
    public class DeepL : AddonConnector
    {
        private const string _host = "https://translator.example";
        private const string _apiVersion = "1";

        /// <summary>
        /// Static, so every DeepL instance shares it; Apply reloads it before each run, and
        /// CreateRequest reads it when a request is built.
        /// </summary>
        private static string _licenceKey = string.Empty;
        /// <summary>
        /// Static lock object, so Translate calls are serialized across all instances and threads,
        /// including the cache lookup and the write back.
        /// </summary>
        private static readonly object translationLock = new object();

        /// <summary>
        /// Set by Apply from the article's first supported language. StoreTextsInWawi,
        /// InheritDefaultTexts and the variation overload of TranslateMissingTexts read it, so
        /// Apply must set it before they run.
        /// </summary>
        private Sprache _defaultLanguage;

        public DeepL(Common.Database.Unicorn.UShop shop, Common.Settings.ShopSettings shopSettings) : base(shop, shopSettings)
        {
            Name = "DeepL";
        }

        /// <summary>
        /// Runs the whole translation pass for one article. Each text group is tried on its own, so
        /// a failure in one group is logged and the remaining groups and languages still run.
        /// </summary>
        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            // Only the automatic flag is checked here; Translate separately checks DeepLActive and
            // the suppression date.
            if (!shopSettings.DeepLAutomaticActive)
                return;

            ExceptionUtils.DoCatched(() =>
            {
                // The licence key is fetched again on every call and stored in the shared static
                // field.
                DatabaseConnector.DoWith(licence => _licenceKey = Licence.Lic.GetLicence(licence), new LicenceLogin());
            });

            // Without a key with content, nothing is translated or stored.
            if (!_licenceKey.HasContent())
                return;

            try
            {
                var wawiShop = new WawiShop(shopSettings.ArticleDetailsFromShop);

                // The first supported language is the source language and is never a translation
                // target. An empty list throws here, and the outer catch logs that against the
                // shop.
                _defaultLanguage = artikel.SupportedLanguages[0];

                // Collects whether any group produced a new text, so the database is written only
                // when needed.
                var textsChanged = false;
                foreach (var targetLanguage in artikel.SupportedLanguages.Where(sprache => !sprache.Equals(_defaultLanguage)))
                {
                    try
                    {
                        if (TranslateMissingTexts(unicorn, artikel.Bezeichnungen, targetLanguage, artikel.Name))
                            textsChanged = true;
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    try
                    {
                        if (TranslateMissingTexts(unicorn, artikel.Beschreibungen, targetLanguage, artikel.Beschreibung))
                            textsChanged = true;
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    try
                    {
                        if (TranslateMissingTexts(unicorn, artikel.KurzBeschreibungen, targetLanguage, artikel.KurzBeschreibung))
                            textsChanged = true;
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    // Attribute values and attribute titles are separate dictionaries and each
                    // gets its own fallback text.
                    if (artikel.ArtikelAttribute != null)
                    {
                        foreach (var attribut in artikel.ArtikelAttribute)
                        {
                            try
                            {
                                if (TranslateMissingTexts(unicorn, attribut.Werte, targetLanguage, attribut.Wert))
                                    textsChanged = true;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }

                            try
                            {
                                if (TranslateMissingTexts(unicorn, attribut.Titels, targetLanguage, attribut.Titel))
                                    textsChanged = true;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        }
                    }

                    // Covers the case where the article is itself a variation article with
                    // multi-language properties.
                    if (artikel.IsVako)
                        if (artikel is VakoArtikel vako)
                            if (vako.EigenschaftenMultiLanguage != null)
                                try
                                {
                                    if (TranslateMissingTexts(unicorn, vako, targetLanguage))
                                        textsChanged = true;
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }

                    // Child variation articles are handled one by one, so one failing child does
                    // not stop the others.
                    if (artikel.VakoArtikel != null)
                        foreach (var vako in artikel.VakoArtikel)
                            try
                            {
                                if (TranslateMissingTexts(unicorn, vako, targetLanguage))
                                    textsChanged = true;
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                }

                // Runs even when nothing was translated, so the article's plain fields still take
                // the default language's texts when they are empty.
                InheritDefaultTexts(artikel);

                if (textsChanged)
                    StoreTextsInWawi(wawi, artikel, wawiShop);
            }
            catch (Exception e)
            {
                // Catches anything outside the per-group handlers, such as an empty language list,
                // and logs it with the shop.
                Log.Warning(e, shop);
            }
        }

        /// <summary>
        /// Writes every non-default language text that has content, not only the ones translated in
        /// this run. Each language has its own try, so one failing language does not block the
        /// rest.
        /// </summary>
        private void StoreTextsInWawi(DatabaseConnector wawi, Artikel artikel, WawiShop wawiShop)
        {
            foreach (var targetLanguage in artikel.SupportedLanguages.Where(sprache => !sprache.Equals(_defaultLanguage)))
            {
                try
                {
                    // Names, descriptions and short descriptions share one writer and differ only
                    // in the ArtikelBeschreibungType passed in.
                    if (artikel.Bezeichnungen.ContainsKey(targetLanguage))
                        if (artikel.Bezeichnungen[targetLanguage].HasContent())
                            TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, targetLanguage, ArtikelBeschreibungType.NAME, artikel.Bezeichnungen[targetLanguage]);

                    if (artikel.Beschreibungen.ContainsKey(targetLanguage))
                        if (artikel.Beschreibungen[targetLanguage].HasContent())
                            TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, targetLanguage, ArtikelBeschreibungType.BESCREIBUNG,
                                artikel.Beschreibungen[targetLanguage]);

                    if (artikel.KurzBeschreibungen.ContainsKey(targetLanguage))
                        if (artikel.KurzBeschreibungen[targetLanguage].HasContent())
                            TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, targetLanguage, ArtikelBeschreibungType.KURZBESCHREIBUNG,
                                artikel.KurzBeschreibungen[targetLanguage]);

                    // Attribute values are written as WAWIATTRIBUTE and attribute titles as
                    // WAWIFIELD1, through the same setter.
                    if (artikel.ArtikelAttribute != null)
                        foreach (var attribut in artikel.ArtikelAttribute)
                        {
                            try
                            {
                                if (attribut.Werte.ContainsKey(targetLanguage))
                                    if (attribut.Werte[targetLanguage].HasContent())
                                        TArtikelAttribut.SetAttributInWawiArticle(wawi, wawiShop, artikel, attribut, attribut.Werte[targetLanguage],
                                            targetLanguage, false, ArtikelAttributType.WAWIATTRIBUTE);
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }

                            try
                            {
                                if (attribut.Titels.ContainsKey(targetLanguage))
                                    if (attribut.Titels[targetLanguage].HasContent())
                                        TArtikelAttribut.SetAttributInWawiArticle(wawi, wawiShop, artikel, attribut, attribut.Titels[targetLanguage],
                                            targetLanguage, false, ArtikelAttributType.WAWIFIELD1);
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        }

                    // Variation property titles and values are written only when their WawiId is
                    // positive, because that id addresses the existing Wawi row.
                    if (artikel.IsVako)
                        if (artikel is VakoArtikel vako)
                            if (vako.EigenschaftenMultiLanguage != null)
                                if (vako.EigenschaftenMultiLanguage.ContainsKey(targetLanguage))
                                    try
                                    {
                                        foreach (var wertEigenschaft in vako.EigenschaftenMultiLanguage[targetLanguage])
                                        {
                                            if (wertEigenschaft.Name.HasContent())
                                                if (wertEigenschaft.WawiId > 0)
                                                    TEigenschaftSprache.InsertOrUpdateEigenschaftTitel(wawi, Convert.ToInt32(wertEigenschaft.WawiId),
                                                        targetLanguage, wertEigenschaft.Name);

                                            if (wertEigenschaft.Wert != null)
                                                if (wertEigenschaft.Wert.Wert.HasContent())
                                                    if (wertEigenschaft.Wert.WawiId > 0)
                                                        TEigenschaftWertSprache.InsertOrUpdateEigenschaftWert(wawi,
                                                            Convert.ToInt32(wertEigenschaft.Wert.WawiId),
                                                            targetLanguage, wertEigenschaft.Wert.Wert);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }

                    // Same writes as above for each child variation; the null-conditional skips
                    // null children.
                    if (artikel.VakoArtikel != null)
                        foreach (var vako in artikel.VakoArtikel)
                            try
                            {
                                if (vako?.EigenschaftenMultiLanguage != null)
                                    if (vako.EigenschaftenMultiLanguage.ContainsKey(targetLanguage))
                                        try
                                        {
                                            foreach (var wertEigenschaft in vako.EigenschaftenMultiLanguage[targetLanguage])
                                            {
                                                if (wertEigenschaft.Name.HasContent())
                                                    if (wertEigenschaft.WawiId > 0)
                                                        TEigenschaftSprache.InsertOrUpdateEigenschaftTitel(wawi,
                                                            Convert.ToInt32(wertEigenschaft.WawiId), targetLanguage, wertEigenschaft.Name);

                                                if (wertEigenschaft.Wert != null)
                                                    if (wertEigenschaft.Wert.Wert.HasContent())
                                                        if (wertEigenschaft.Wert.WawiId > 0)
                                                            TEigenschaftWertSprache.InsertOrUpdateEigenschaftWert(wawi,
                                                                Convert.ToInt32(wertEigenschaft.Wert.WawiId), targetLanguage,
                                                                wertEigenschaft.Wert.Wert);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e);
                                        }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        /// <summary>
        /// Copies default-language texts into the article's single-value fields only when those
        /// fields are empty, so existing values are never overwritten.
        /// </summary>
        private void InheritDefaultTexts(Artikel artikel)
        {
            try
            {
                if (!artikel.Name.HasContent())
                    if (artikel.Bezeichnungen != null)
                        if (artikel.Bezeichnungen.ContainsKey(_defaultLanguage))
                            if (artikel.Bezeichnungen[_defaultLanguage].HasContent())
                                artikel.Name = artikel.Bezeichnungen[_defaultLanguage];

                if (!artikel.Beschreibung.HasContent())
                    if (artikel.Beschreibungen != null)
                        if (artikel.Beschreibungen.ContainsKey(_defaultLanguage))
                            if (artikel.Beschreibungen[_defaultLanguage].HasContent())
                                artikel.Beschreibung = artikel.Beschreibungen[_defaultLanguage];

                if (!artikel.KurzBeschreibung.HasContent())
                    if (artikel.KurzBeschreibungen != null)
                        if (artikel.KurzBeschreibungen.ContainsKey(_defaultLanguage))
                            if (artikel.KurzBeschreibungen[_defaultLanguage].HasContent())
                                artikel.KurzBeschreibung = artikel.KurzBeschreibungen[_defaultLanguage];
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Translates variation property names and values into targetLanguage, matching language
        /// entries to global properties by WawiId. It returns true only when a name or value text
        /// was filled in; syncing Aktiv or WawiId alone does not count as a change.
        /// </summary>
        private bool TranslateMissingTexts(DatabaseConnector unicorn, VakoArtikel vako, Sprache targetLanguage)
        {
            var textChanged = false;

            // A variation without global properties has nothing to translate from.
            if (vako == null || vako.Eigenschaften == null)
                return false;

            try
            {
                // Creates the language map and the list for this language on demand, so the
                // lookups below can index without checks.
                if (vako.EigenschaftenMultiLanguage == null)
                    vako.EigenschaftenMultiLanguage = new Dictionary<Sprache, List<WertEigenschaft>>();

                if (!vako.EigenschaftenMultiLanguage.ContainsKey(targetLanguage))
                    vako.EigenschaftenMultiLanguage[targetLanguage] = new List<WertEigenschaft>();

                foreach (var wertEigenschaftGlobal in vako.Eigenschaften)
                {
                    // Only global properties with both a name and a value text are used as
                    // sources.
                    if (wertEigenschaftGlobal.Name.HasContent())
                        if (wertEigenschaftGlobal.Wert != null)
                            if (wertEigenschaftGlobal.Wert.Wert.HasContent())
                            {
                                // Finds the existing entry for this language by WawiId, or adds an
                                // empty one, so a rerun fills gaps instead of adding duplicates.
                                var wertEigenschaft = vako.EigenschaftenMultiLanguage[targetLanguage]
                                    .FirstOrDefault(eig => eig.WawiId == wertEigenschaftGlobal.WawiId);

                                if (wertEigenschaft == null)
                                {
                                    wertEigenschaft = new WertEigenschaft {WawiId = wertEigenschaftGlobal.WawiId};
                                    vako.EigenschaftenMultiLanguage[targetLanguage].Add(wertEigenschaft);
                                }

                                // Existing translated names are kept; only empty ones are
                                // translated, with the default language given as the source.
                                if (!wertEigenschaft.Name.HasContent())
                                {
                                    var newText = Translate(unicorn, wertEigenschaftGlobal.Name, targetLanguage, _defaultLanguage);
                                    if (newText.HasContent())
                                    {
                                        wertEigenschaft.Name = newText;
                                        textChanged = true;
                                    }
                                }

                                // A missing value is cloned from the global one, and the fields
                                // below are then aligned with it. Its text stays the
                                // source-language text until the translation below replaces it.
                                if (wertEigenschaft.Wert == null)
                                    wertEigenschaft.Wert = wertEigenschaftGlobal.Wert.Clone();

                                // Sprache, Aktiv and WawiId always follow the global value, even
                                // when a translated text already exists.
                                wertEigenschaft.Wert.Sprache = targetLanguage;
                                wertEigenschaft.Wert.Aktiv = wertEigenschaftGlobal.Wert.Aktiv;
                                wertEigenschaft.Wert.WawiId = wertEigenschaftGlobal.Wert.WawiId;

                                // The clone above copies the global text, so this branch runs only
                                // when the global text was copied as empty or an existing entry
                                // had no text.
                                if (!wertEigenschaft.Wert.Wert.HasContent())
                                {
                                    var newText = Translate(unicorn, wertEigenschaftGlobal.Wert.Wert, targetLanguage, _defaultLanguage);
                                    if (newText.HasContent())
                                    {
                                        wertEigenschaft.Wert.Wert = newText;
                                        textChanged = true;
                                    }
                                }
                            }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return textChanged;
        }

        /// <summary>
        /// Fills texte[targetLanguage] when it is absent or empty, using another language's text as
        /// the source and fallbackText as the last resort. It returns true only when a non-empty
        /// translation was stored.
        /// </summary>
        private bool TranslateMissingTexts(DatabaseConnector unicorn, Dictionary<Sprache, string> texte, Sprache targetLanguage, string fallbackText)
        {
            if (texte == null)
                texte = new Dictionary<Sprache, string>();

            var textChanged = false;

            try
            {
                // A target language that already has content is left alone, so no request is made.
                if (!texte.ContainsKey(targetLanguage) || !texte[targetLanguage].HasContent())
                {
                    var sourceText = string.Empty;
                    Sprache sourceLanguage = null;

                    // The last entry with content in enumeration order wins. With German "Tisch"
                    // and then French "table" both present, the source becomes "table" with French
                    // as the source language.
                    foreach (var text in texte)
                        if (text.Value.HasContent())
                        {
                            sourceText = text.Value;
                            sourceLanguage = text.Key;
                        }

                    // When no language has content, the fallback is used with no source language,
                    // so the request is sent without source_lang.
                    if (!sourceText.HasContent())
                    {
                        sourceText = fallbackText;
                        sourceLanguage = null;
                    }

                    var translatedText = Translate(unicorn, sourceText, targetLanguage, sourceLanguage);

                    // An empty result leaves the dictionary unchanged, and Translate logs any
                    // failure rather than throwing.
                    if (translatedText.HasContent())
                    {
                        texte[targetLanguage] = translatedText;
                        textChanged = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return textChanged;
        }

        /// <summary>
        /// Returns the translation of sourceText into targetLanguage, or an empty string when the
        /// feature is off, suppressed, the input is empty or the request gives nothing. The whole
        /// method runs under the shared lock.
        /// </summary>
        public string Translate(DatabaseConnector unicorn, string sourceText, Sprache targetLanguage, Sprache sourceLanguage = null)
        {
            lock (translationLock)
            {
                var translation = string.Empty;

                // These guards return empty before any cache lookup, so turning the feature off
                // also hides cached translations.
                if (!shopSettings.DeepLActive)
                    return translation;

                // Set by the limit-exceeded handling below; until that moment every call returns
                // empty.
                if (shopSettings.DeepLSuppressedUntil > DateTime.Now)
                    return translation;

                if (!sourceText.HasContent())
                    return translation;

                if (targetLanguage == null)
                    return translation;

                // The cache key is the source-text hash plus the target language. The source
                // language is not part of the key, so the same text from different source
                // languages shares one entry.
                var hash = MediaUploadTask.GetStringHash(sourceText);

                translation = UTranslation.GetTranslation(unicorn, hash, targetLanguage);

                if (translation.HasContent())
                    return translation;

                try
                {
                    // The text and languages are sent as query parameters, and the licence key is
                    // added by CreateRequest.
                    var request = CreateRequest().WithQueryParameter("target_lang", targetLanguage.Iso2)
                        .WithQueryParameter("text", sourceText);
                    
                    if(sourceLanguage != null)
                        request.WithQueryParameter("source_lang", sourceLanguage.Iso2);

                    // The raw response is passed to Log.Verbose.
                    var response = request.Post<DeepLResponse>(debugResult => Log.Verbose(debugResult));
                    
                    // The error callback is empty on purpose at this level: errors are still
                    // mapped and may change settings inside Handle, and translation stays empty.
                    Handle(response, errors =>
                    {
                    }, deepLResponse =>
                    {
                        // Only the first returned translation is used; further items are ignored.
                        if (deepLResponse?.Translations != null)
                            if (deepLResponse?.Translations?.Count > 0)
                                translation = deepLResponse.Translations[0].Text;
                    });
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                // Only non-empty results are cached, so a failed request is retried on the next
                // call.
                if (translation.HasContent())
                    UTranslation.AddTranslation(unicorn, hash, targetLanguage, translation);

                return translation;
            }
        }

        /// <summary>
        /// Builds a form-encoded request to the api.php endpoint on _host, with the current shared
        /// licence key attached.
        /// </summary>
        private ApiRequest CreateRequest()
        {
            return new ApiRequest($"{_host}/api.php", "application/x-www-form-urlencoded")
                .WithQueryParameter("licencekey", _licenceKey);
        }

        /// <summary>
        /// Wraps the general Handle with a handler for the two mapped translation errors. The
        /// handler returns false in every case, so onError still runs after the settings have been
        /// changed.
        /// </summary>
        private void Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError,
            Action<T> success)
        {
            Handle(response, onError, success, e =>
            {
                var returnValue = false;

                // Not activated: both flags are turned off and saved, so Apply returns at its
                // first check and Translate returns empty from then on.
                if (e == ItemError.Translation.NotActivated)
                {
                    shopSettings.DeepLAutomaticActive = false;
                    shopSettings.DeepLActive = false;
                    DatabaseConnector.DoWithUnicorn(unicorn => SettingsConnector.SaveSettings(unicorn, "DeepL", shop,
                        shopSettings, true));
                }

                // Limit exceeded: translation is paused until the first day of next month.
                if (e == ItemError.Translation.LimitExceeded)
                {
                    var today = DateTime.Now;
                    // Year and month both come from the same AddMonths(1) result, so a call in
                    // December gives the first of January of the next year. Any day in a month
                    // gives the first of the following month.
                    shopSettings.DeepLSuppressedUntil = new DateTime(today.AddMonths(1).Year, today.AddMonths(1).Month,
                        1);
                    // Saves the suppression date and then sets a GUI notification in the
                    // application settings, telling the user that the monthly limit is reached.
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        SettingsConnector.SaveSettings(unicorn, "DeepL", shop, shopSettings, true);
                        var appSettings = SettingsConnector.LoadSettings(unicorn);
                        if (appSettings != null)
                        {
                            appSettings.ShowGuiNotification = true;
                            appSettings.GuiNotification =
                                "Sie haben das Limit an Übersetzungen / Kosten für diesen Monat erreicht.\r\n Im nächsten Montag können wieder Texte übersetzt werden.\r\n\r\nWenn Sie eine Erhöhung des Limits wünschen,\r\nwenden Sie sich an unseren Kundendienst unter support@shop-service.example\r\n\r\nEine Auflistung der bisherigen Kosten sehen Sie in Ihrem unicorn Kundencenter unter \r\nkundencenter.shop-service.example";
                            SettingsConnector.SaveSettings(unicorn, "DeepL", appSettings, true);
                        }
                    });
                }

                return returnValue;
            });
        }

        /// <summary>
        /// Turns a failed response into an ItemError. Status 403 and 402 are checked first. After
        /// that, English and German keywords in the message are checked in order: activation words
        /// before limit words. For example, status 500 with the message "no credit left" maps to
        /// LimitExceeded.
        /// </summary>
        private ItemError MapError(int code, string message)
        {
            if (code == (int) HttpStatusCode.Forbidden)
                return ItemError.Translation.NotActivated;
            if (code == (int) HttpStatusCode.PaymentRequired)
                return ItemError.Translation.LimitExceeded;
            if (message.HasContent())
            {
                if (message.ToLower().Contains("activ") || message.ToLower().Contains("aktiv") ||
                    message.ToLower().Contains("freigegeben") || message.ToLower().Contains("enable"))
                {
                    return ItemError.Translation.NotActivated;
                }
                else if (message.ToLower().Contains("exceed") || message.ToLower().Contains("exce") ||
                         message.ToLower().Contains("überschritten") || message.ToLower().Contains("ueberschritt") ||
                         message.ToLower().Contains("verbrauch") || message.ToLower().Contains("credit") ||
                         message.ToLower().Contains("guthaben") || message.ToLower().Contains("aufgebraucht"))
                {
                    return ItemError.Translation.LimitExceeded;
                }
            }

            // Anything unrecognized keeps its status code and message as a generic ItemError.
            return new ItemError(code, message);
        }

        /// <summary>
        /// returns true if the logic is completed
        /// </summary>
        private bool Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError,
            Action<T> success, Func<ItemError, bool> handle)
        {
            // Any 2xx status counts as success. A success response without an entity is reported
            // to onError as "No entity" with the same status code.
            if (response.StatusCode >= 200 && response.StatusCode < 300)
                response.Entity.Apply(success)
                    .Handle(() =>
                    {
                        onError(new ItemError(response.StatusCode, "No entity").ToList());
                    });
            else
            {
                // The error text comes from the JSON body's message field, lowercased. When the
                // body cannot be used, the HTTP status message is taken, or "Unknown" if there is
                // none.
                var message = response.Body
                    .TryMap(s => Unwrap(s))
                    .TryMap(b => b.ToLower())
                    .GetOrDefault(response.StatusMessage.GetOrDefault("Unknown"));

                var error = MapError(response.StatusCode, message);

                // The special-case handler runs first, and onError runs only when it returns
                // false.
                if (!handle(error))
                {
                    onError(error.ToList());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the message field of a JSON error body; a JSON object without that field gives
        /// null.
        /// </summary>
        private string Unwrap(string json)
        {
            return JsonConvert.DeserializeObject<MessageWrapper>(json).Message;
        }
    }

    /// <summary>
    /// Response body of the translation endpoint: a "translations" array, of which Translate reads
    /// only the first item.
    /// </summary>
    public class DeepLResponse
    {
        [JsonProperty(PropertyName = "translations")]
        public List<Translation> Translations { get; set; }
    }

    /// <summary>
    /// One translated item, with the detected source language and the translated text.
    /// </summary>
    public class Translation
    {
        [JsonProperty(PropertyName = "detected_source_language")]
        public string DetectedSourceLanguage { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        public string translatedText { get; set; }
        public string detectedSourceLanguage { get; set; }
    }

    /// <summary>
    /// Error body shape used by Unwrap to get the service's message text.
    /// </summary>
    public class MessageWrapper
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
