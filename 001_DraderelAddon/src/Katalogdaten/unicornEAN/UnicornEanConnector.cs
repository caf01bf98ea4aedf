/*
 * Enriches articles from an external EAN catalogue service and writes the results into the Wawi
 * database and a local EAN cache table. OnCreate must run first: it reads the shop settings into
 * the fields that gate every later step and records the time of the daily check. Apply then asks
 * HasProduktDatenblatt whether the article's stored last-update date is still within the
 * configured interval. If it is not, and the article has an EAN, Apply sends a request.
 * VerarbeiteResponse merges the answer into the article and stamps a new last-update date, and
 * SendToWawi writes article, descriptions, attributes and manufacturer back to the Wawi tables.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Addon.Katalogdaten.unicornEAN.Communication;
using Draderel.Addon.Katalogdaten.unicornEAN.Response;
using Answer = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answer;
using Answers = Draderel.Addon.Katalogdaten.unicornEAN.Response.Answers;
using AnswerState = Draderel.Addon.Katalogdaten.unicornEAN.Response.AnswerState;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using THersteller = Draderel.Wawi.JTL.Table.THersteller;
using TAttribut = Draderel.Wawi.JTL.Table.TAttribut;

namespace Draderel.Addon.Katalogdaten.unicornEAN
{
    /// <summary>
    ///   A frontend for the unicorn EAN portal.
    /// </summary>
    public class UnicornEanConnector : KatalogDatenConnector
    {
        /// <summary>
        /// Interval keyword compared in HasProduktDatenblatt; it is only set in OnCreate, so
        /// HasProduktDatenblatt needs OnCreate to have run first.
        /// </summary>
        private string updateIntervall;
        public bool unicornEanActive;
        /// <summary>
        /// Defaults to five days back so that, with no stored check time, Apply's one-day check
        /// passes and lookups run.
        /// </summary>
        public DateTime unicornEanLastCheck = DateTime.Now.AddDays(-5);
        public bool unicornEanActiveDescription;
        public bool unicornEanActiveAttribute;

        /// <summary>
        /// Name of the Wawi article attribute that holds the last lookup date as dd.MM.yyyy; it is
        /// written by VerarbeiteResponse and read by HasProduktDatenblatt, so both must use this
        /// same name.
        /// </summary>
        private const string attributLastUse = "unicorn|Katalogdaten|last update U";
        internal const string Url = "http://storage.example";
        internal const string ApiKey = "YOUR_API_KEY";

        public UnicornEanConnector(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
        }

        public override void OnCreate(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            base.OnCreate(wawi, unicorn);
            // A missing interval setting falls back to "month", one of the keywords
            // HasProduktDatenblatt recognises.
            updateIntervall = shopSettings.UnicornEanUpdateIntervall ?? "month";
            // The switch for the feature as a whole, for descriptions and for attributes are all
            // taken from the same Katalogdaten setting, so they are either all on or all off after
            // OnCreate.
            unicornEanActive = shopSettings.Katalogdaten;
            unicornEanActiveDescription = shopSettings.Katalogdaten;
            unicornEanActiveAttribute = shopSettings.Katalogdaten;

            var valueLastCheckEan = shopSettings.UnicornEanLastCheck;

            if (TextUtils.HasContent(valueLastCheckEan))
            {
                // DateTime.Parse uses the current culture, which matches the
                // DateTime.Now.ToString() format written below; an unparsable stored value throws
                // here.
                unicornEanLastCheck = DateTime.Parse(valueLastCheckEan);
            }

            if (unicornEanActive)
            {
                // The new time goes only into the saved settings, not into unicornEanLastCheck.
                // Apply in this run therefore still sees the older value and does its work. A
                // later OnCreate within a day reads the new time, and Apply then returns at once.
                if (unicornEanLastCheck <= DateTime.Now.AddDays(-1))
                {
                    var settings = SettingsConnector.LoadSettings(unicorn, shop, false);
                    settings.UnicornEanLastCheck = DateTime.Now.ToString();
                    SettingsConnector.SaveSettings(unicorn, typeof(UnicornEanConnector).Name, shop, settings, false);
                }
            }
        }

        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            // Lookups only happen when the feature is on and the last recorded check is more than
            // a day old; otherwise the article is left untouched.
            if (!unicornEanActive || unicornEanLastCheck >= DateTime.Now.AddDays(-1)) return;

            if (!HasProduktDatenblatt(wawi, artikel))
            {
                var request = new Request(ApiKey, Url, "POST");
                var valuesDict = new Dictionary<string, string>();
                Answer answer = null;

                // Articles without an EAN are never sent, so answer stays null and nothing further
                // happens for them.
                if (TextUtils.HasContent(artikel.Ean))
                {
                    Log.Info("Get draderel Data for Artikel: " + artikel.Name + " / EAN: " + artikel.Ean);
                    valuesDict.Add("ean", artikel.Ean);
                    answer = request.Send("getArtikeldetails", valuesDict);
                }

                // An answer counts as usable only when it carries a product name; anything else is
                // dropped without writing to either database.
                if (answer != null && answer.answer != null && TextUtils.HasContent(answer.answer.Produktbezeichnung))
                {
                    var ans = answer.answer;
                    // VerarbeiteResponse also saves the new last-update attribute in Wawi, before
                    // SendToWawi writes the article itself.
                    artikel = VerarbeiteResponse(wawi, artikel, ans);

                    SendToWawi(wawi, artikel);

                    // The local cache holds one row per EAN. For a row that already exists, only
                    // the Sync flag is set and its stored texts are kept. A new row is filled from
                    // the merged article and the raw attribute string of the answer.
                    var ean = unicorn.Select<UEAN>().Where(UEAN.Columns.Ean, artikel.Ean).ExecuteFirst();
                    if (ean != null)
                    {
                        ean.Sync = true;
                        unicorn.Save(ean);
                        return;
                    }
                    ean = new UEAN();
                    ean.EAN = artikel.Ean;
                    ean.Sync = true;
                    ean.Hersteller = artikel.Hersteller.Name;
                    ean.Kurzbeschreibung = artikel.KurzBeschreibung;
                    ean.Langbeschreibung = artikel.Beschreibung;
                    ean.MPN = artikel.Mpn;
                    ean.Produktbezeichnung = artikel.Name;
                    ean.Attribute = ans.Attribute;
                    unicorn.Save(ean);
                }
            }
        }

        /// <summary>
        /// Returns true when the article still counts as current, which makes Apply skip it. For
        /// example, with "week" and a stored date ten days back, lastUpdate plus seven days is
        /// three days ago, which is before now, so the result is false and a lookup runs.
        /// </summary>
        private bool HasProduktDatenblatt(DatabaseConnector wawi, Artikel artikel)
        {
            var lastUse = new TArtikelAttribute();
            try
            {
                lastUse = wawi.Select<TArtikelAttribute>()
                            .Where(TArtikelAttribute.Columns.Artikel, artikel.WawiId)
                            .Where(TArtikelAttribute.Columns.Name, attributLastUse)
                            .ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }

            // With no last-update attribute the article has never been fetched, and the method
            // falls through to false.
            if (lastUse != null)
            {
                var lastUpdate = DateTime.Now;
                try
                {
                    // If the stored text does not match dd.MM.yyyy, lastUpdate stays at now, so
                    // every timed interval treats the article as just updated.
                    lastUpdate = DateTime.ParseExact(lastUse.Value, "dd.MM.yyyy", null);
                }
                catch (Exception e)
                {
                    Log.Warning(e.Message);
                }

                // Both English and German keywords are accepted, case-insensitively. "never" or
                // "einmalig" blocks every repeat lookup once the attribute exists, and an unknown
                // keyword falls through to false, which means a lookup on every run.
                switch (updateIntervall.ToLower())
                {
                    case "never":
                    case "einmalig":
                        return true;
                    case "day":
                    case "täglich":
                        return lastUpdate.AddDays(1) >= DateTime.Now;
                    case "week":
                    case "wöchentlich":
                        return lastUpdate.AddDays(7) >= DateTime.Now;
                    case "month":
                    case "monatlich":
                        return lastUpdate.AddMonths(1) >= DateTime.Now;
                    case "year":
                    case "jährlich":
                        return lastUpdate.AddYears(1) >= DateTime.Now;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the merged article into the Wawi tables: the article row, its description row,
        /// each attribute value in whichever typed slot the attribute already uses, and finally the
        /// manufacturer link.
        /// </summary>
        private void SendToWawi(DatabaseConnector wawi, Artikel artikel)
        {
            var jArt = new TArtikel();
            try
            {
                jArt = wawi.Select<TArtikel>().Where(TArtikel.Columns.Id, artikel.WawiId).ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }


            if (jArt != null)
            {
                var jArtDesc = wawi.Select<TArtikelBeschreibung>().Where(TArtikelBeschreibung.Columns.Artikel, jArt.Id).ExecuteFirst() ?? new TArtikelBeschreibung();
                // A new description row is written through the text procedure in the standard
                // language below, because a generic insert would give it a new key instead of the
                // article's.
                var hasDescription = jArtDesc.Artikel == jArt.Id;
                // Only an existing description row is saved through wawi.Save; a missing one is
                // created through InsertOrUpdateText further down.
                if (hasDescription)
                    wawi.Save(jArtDesc);
                jArtDesc.Name = artikel.Name;
                jArt.HAN = artikel.Mpn;
                jArt.Barcode = artikel.Ean;
                jArt.Mod = DateTime.Now;

                // Descriptions are only written when description handling is enabled; otherwise
                // the fields of jArtDesc keep what was loaded or stay empty on a new row.
                if (unicornEanActiveDescription)
                {
                    jArtDesc.Beschreibung = artikel.Beschreibung;
                    jArtDesc.KurzBeschreibung = artikel.KurzBeschreibung;
                }

                wawi.Save(jArt);
                // The article id is set on the description only after the article row has been
                // saved.
                jArtDesc.Artikel = (int)jArt.Id;
                if (hasDescription)
                    wawi.Save(jArtDesc);
                else
                {
                    var standard = Draderel.Wawi.JTL.NewTable.TSpracheUsed.GetStandard(wawi);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Name, jArtDesc.Name);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Beschreibung, jArtDesc.Beschreibung);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.KurzBeschreibung, jArtDesc.KurzBeschreibung);
                }

                // Records the article change in the Wawi log with the Katalogdaten marker.
                TLog.ArticleChanged(wawi, artikel, "(Katalogdaten)");
                foreach (var attr in artikel.ArtikelAttribute)
                {
                    // When attribute handling is off, only the attribute titled "last update U" is
                    // still written.
                    if (!unicornEanActiveAttribute && !attr.Titel.Equals("last update U")) continue;
                    var jAttr = new TAttribut();

                    try
                    {
                        jAttr = wawi.Select<TAttribut>()
                            .Where(TAttribut.Columns.Artikel, artikel.WawiId)
                            .Where(TAttribut.Columns.Name, attr.Titel)
                            .ExecuteFirst();
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e.Message);
                    }

                    // An attribute that does not exist yet is always created as a text attribute.
                    // The text row is inserted first so that its Id can be stored in the new
                    // attribute's Text reference.
                    if (jAttr == null)
                    {
                        var jTxtAttr = new TTextattr();
                        jTxtAttr.Value = attr.Wert;
                        wawi.Insert(jTxtAttr);

                        jAttr = new TAttribut();
                        jAttr.Artikel = artikel.WawiId;
                        jAttr.Name = attr.Titel;
                        jAttr.Text = jTxtAttr.Id;
                        wawi.Save(jAttr);
                    }
                    else
                    {
                        // An existing attribute may point at string, text, integer or float
                        // storage. Each reference that is non-zero gets the new value, so one
                        // attribute with several slots set has all of them updated.
                        if (jAttr.String != 0)
                        {
                            var jAttrValue = new TString();
                            try
                            {
                                jAttrValue = wawi.Select<TString>().Where(TString.Columns.Id, jAttr.String).ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e.Message);
                            }
                            jAttrValue.Value = attr.Wert;
                            wawi.Save(jAttrValue);
                        }
                        if (jAttr.Text != 0)
                        {
                            var jAttrValue = new TTextattr();
                            try
                            {
                                jAttrValue = wawi.Select<TTextattr>().Where(TTextattr.Columns.Id, jAttr.Text).ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e.Message);
                            }
                            jAttrValue.Value = attr.Wert;
                            wawi.Save(jAttrValue);
                        }
                        if (jAttr.Int != 0)
                        {
                            var jAttrValue = new TInt();
                            try
                            {
                                jAttrValue = wawi.Select<TInt>().Where(TInt.Columns.Id, jAttr.Int).ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e.Message);
                            }
                            try
                            {
                                // A value that is not an integer, such as "12,5", throws here. It
                                // is then stored in a new text row, and the attribute is switched
                                // from its Int slot to that text, so later runs take the text
                                // branch.
                                jAttrValue.Value = Convert.ToInt64(attr.Wert);
                                wawi.Save(jAttrValue);
                            }
                            catch (Exception)
                            {
                                var jTxtAttr = new TTextattr();
                                jTxtAttr.Value = attr.Wert;
                                wawi.Save(jTxtAttr);

                                jAttr.Text = jTxtAttr.Id;
                                jAttr.Int = 0;
                                wawi.Save(jAttr);
                            }
                        }

                        if (jAttr.Float != 0)
                        {
                            var jAttrValue = new TFloat();
                            try
                            {
                                jAttrValue = wawi.Select<TFloat>().Where(TFloat.Columns.Id, jAttr.Float).ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e.Message);
                            }
                            try
                            {
                                jAttrValue.Value = (float)Convert.ToDouble(attr.Wert);
                                wawi.Save(jAttrValue);
                            }
                            catch (Exception)
                            {
                                var jTxtAttr = new TTextattr();
                                jTxtAttr.Value = attr.Wert;
                                wawi.Save(jTxtAttr);

                                jAttr.Text = jTxtAttr.Id;
                                jAttr.Float = 0;
                                wawi.Save(jAttr);
                            }
                        }
                    }
                }
            }

            //Hersteller
            var jMan = new THersteller();
            try
            {
                // The manufacturer is looked up by exact name. An unknown name creates a new
                // manufacturer row, and this happens even when the article row was not found
                // above.
                jMan = wawi.Select<THersteller>().Where(THersteller.Columns.Name, artikel.Hersteller.Name).ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }
            if (jMan == null)
            {
                var man = new THersteller();
                man.Name = artikel.Hersteller.Name;
                wawi.Save(man);
                jMan = man;
            }

            // The found or new manufacturer is then linked to the article.
            if (jArt != null && TextUtils.HasContent(jMan.Name))
            {
                // The link is only set when the article row exists and the manufacturer has a
                // non-empty name.
                jArt.Hersteller = Convert.ToInt32(jMan.Id);
                wawi.Save(jArt);
            }
        }

        /// <summary>
        /// Fills only article fields that are empty, such as name, manufacturer, MPN and EAN, and
        /// never overwrites them. It then merges descriptions and attributes and stamps the
        /// last-update attribute. The same article object is changed in place and returned.
        /// </summary>
        private Artikel VerarbeiteResponse(DatabaseConnector wawi, Artikel artikel, Answers answer)
        {
            if (!TextUtils.HasContent(artikel.Name))
            {
                artikel.Name = answer.Produktbezeichnung;
                Log.Info("got new name data for {0}: {1}", artikel.Name, answer.Produktbezeichnung);
            }

            var manufacturer = answer.Hersteller;
            if (manufacturer != null && manufacturer.Contains(","))
            {
                // Keeps only the text before the first comma; for example "Acme, Inc." becomes
                // "Acme".
                manufacturer = manufacturer.Substring(0, manufacturer.IndexOf(','));
            }

            if (manufacturer != null && !TextUtils.HasContent(artikel.Hersteller.Name))
            {
                artikel.Hersteller.Name = manufacturer;
                Log.Info("got new hersteller data for {0}: {1}", artikel.Name, manufacturer);
            }

            if (!TextUtils.HasContent(artikel.Mpn))
            {
                artikel.Mpn = answer.MPN;
                Log.Info("got new mpn data for {0}: {1}", artikel.Name, answer.MPN);
            }

            if (!TextUtils.HasContent(artikel.Ean))
            {
                artikel.Ean = answer.EAN;
                Log.Info("got ean for {0}: {1}", artikel.Name, answer.EAN);
            }

            if (unicornEanActiveDescription)
            {
                // Long descriptions containing "jtl" in any case, or the exact substrings "siehe"
                // or "hallo welt", are rejected. An accepted text replaces an empty description,
                // or is appended after "<br><br>" unless the current description already contains
                // it.
                if (TextUtils.HasContent(answer.Langbeschreibung) && !answer.Langbeschreibung.ToLower().Contains("jtl") && !answer.Langbeschreibung.Contains("siehe") && !answer.Langbeschreibung.Contains("hallo welt"))
                {
                    if (!TextUtils.HasContent(artikel.Beschreibung))
                    {
                        artikel.Beschreibung = answer.Langbeschreibung;
                        Log.Info("got new description data for {0}: {1}", artikel.Name, answer.Langbeschreibung);
                    }
                    else if (!artikel.Beschreibung.Contains(answer.Langbeschreibung))
                    {
                        artikel.Beschreibung += "<br><br>" + answer.Langbeschreibung;
                        Log.Info("updated description data for {0}: {1}", artikel.Name, answer.Langbeschreibung);
                    }
                }


                // The short description follows the same filter and the same append rule as the
                // long one.
                if (TextUtils.HasContent(answer.Kurzbeschreibung) && !answer.Kurzbeschreibung.ToLower().Contains("jtl") && !answer.Kurzbeschreibung.Contains("siehe") && !answer.Kurzbeschreibung.Contains("hallo welt"))
                {
                    if (!TextUtils.HasContent(artikel.KurzBeschreibung))
                    {
                        artikel.KurzBeschreibung = answer.Kurzbeschreibung;
                        Log.Info("got new short description data for {0}: {1}", artikel.Name, answer.Kurzbeschreibung);
                    }
                    else if (!artikel.KurzBeschreibung.Contains(answer.Kurzbeschreibung))
                    {
                        artikel.KurzBeschreibung += "<br><br>" + answer.Kurzbeschreibung;
                        Log.Info("updated short description data for {0}: {1}", artikel.Name, answer.Kurzbeschreibung);
                    }
                }
            }

            if (TextUtils.HasContent(answer.Attribute))
            {
                //Attribute verarbeiten
                var attrs = answer.Attribute.Split('&');
                foreach (var attr in attrs)
                {
                    var temp = attr.Split('=');
                    if (temp.Length <= 1) continue;
                    var key = System.Web.HttpUtility.UrlDecode(temp[0]);
                    var value = System.Web.HttpUtility.UrlDecode(temp[1]);

                    var artAttr = new ArtikelAttribut();
                    artAttr.Titel = key;
                    artAttr.Wert = value;

                    // When the article has no attribute list at all, the parsed pairs are dropped.
                    if (artikel.ArtikelAttribute != null)
                    {
                        try
                        {
                            // FindIndex returns -1 for a key that is not present. The indexer then
                            // throws, and the catch block adds the attribute as a new entry, while
                            // an existing title just gets its value replaced.
                            var index = artikel.ArtikelAttribute.FindIndex(x => x.Titel == key);
                            artikel.ArtikelAttribute[index].Wert = value;
                        }
                        catch
                        {
                            artikel.ArtikelAttribute.Add(artAttr);
                        }
                    }
                }
            }

            //Zuletzt Benutzt
            var lastUse = new TArtikelAttribute();
            try
            {
                lastUse = wawi.Select<TArtikelAttribute>().Where(TArtikelAttribute.Columns.Artikel, artikel.WawiId).Where(TArtikelAttribute.Columns.Name, attributLastUse).ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }
            if (lastUse == null)
            {
                lastUse = new TArtikelAttribute();
                lastUse.Artikel = Convert.ToInt32(artikel.WawiId);
                lastUse.Name = attributLastUse;
            }
            // The date is stored as dd.MM.yyyy, the exact format HasProduktDatenblatt parses; the
            // interval check then counts from the start of that day.
            lastUse.Value = DateTime.Now.ToString("dd.MM.yyyy");
            wawi.Save(lastUse);

            return artikel;
        }
    }
}
