using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Utils;

namespace Draderel.Addon.Translator
{
    /// <summary>
    /// Fills the name, description and short description an article lacks in a supported language
    /// with the Google translation of its first (default) language, using the shop's API key.
    /// Translations are cached like DeepL's.
    /// </summary>
    public class GoogleTranslator : AddonConnector
    {
        private const string Url = "https://translation.googleapis.com/language/translate/v2";

        public GoogleTranslator(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
            Name = "GoogleTranslator";
        }

        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            if (!shopSettings.GoogelTranslatorActive || !shopSettings.GoogelTranslatorKey.HasContent())
                return;

            if (artikel.SupportedLanguages == null || artikel.SupportedLanguages.Count < 2)
                return;

            var defaultLanguage = artikel.SupportedLanguages[0];
            foreach (var targetLanguage in artikel.SupportedLanguages.Where(sprache => !sprache.Equals(defaultLanguage)))
            {
                try
                {
                    TranslateMissingText(unicorn, artikel.Bezeichnungen, defaultLanguage, targetLanguage, artikel.Name);
                    TranslateMissingText(unicorn, artikel.Beschreibungen, defaultLanguage, targetLanguage, artikel.Beschreibung);
                    TranslateMissingText(unicorn, artikel.KurzBeschreibungen, defaultLanguage, targetLanguage, artikel.KurzBeschreibung);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        private void TranslateMissingText(DatabaseConnector unicorn, Dictionary<Sprache, string> texte, Sprache sourceLanguage, Sprache targetLanguage, string fallbackText)
        {
            if (texte == null || (texte.ContainsKey(targetLanguage) && texte[targetLanguage].HasContent()))
                return;

            var sourceText = texte.ContainsKey(sourceLanguage) && texte[sourceLanguage].HasContent() ? texte[sourceLanguage] : fallbackText;
            var translation = Translate(unicorn, sourceText, targetLanguage, sourceLanguage);
            if (translation.HasContent())
                texte[targetLanguage] = translation;
        }

        public string Translate(DatabaseConnector unicorn, string sourceText, Sprache targetLanguage, Sprache sourceLanguage)
        {
            if (!sourceText.HasContent() || targetLanguage == null)
                return string.Empty;

            var hash = MediaUploadTask.GetStringHash(sourceText);
            var translation = UTranslation.GetTranslation(unicorn, hash, targetLanguage);
            if (translation.HasContent())
                return translation;

            try
            {
                var parameters = new NameValueCollection
                {
                    { "key", shopSettings.GoogelTranslatorKey },
                    { "q", sourceText },
                    { "target", targetLanguage.Iso2 },
                    { "format", "text" }
                };
                if (sourceLanguage != null)
                    parameters.Add("source", sourceLanguage.Iso2);

                using (var client = new WebClient())
                {
                    var response = Encoding.UTF8.GetString(client.UploadValues(Url, "POST", parameters));
                    var googleResponse = JsonConvert.DeserializeObject<GoogleResponse>(response);
                    if (googleResponse?.Data?.Translations != null && googleResponse.Data.Translations.Count > 0)
                        translation = WebUtility.HtmlDecode(googleResponse.Data.Translations[0].translatedText);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            if (translation.HasContent())
                UTranslation.AddTranslation(unicorn, hash, targetLanguage, translation);

            return translation;
        }
    }

    public class GoogleResponse
    {
        [JsonProperty(PropertyName = "data")]
        public DeepLResponse Data { get; set; }
    }
}
