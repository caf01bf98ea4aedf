/*
 * Fills gaps in article data from an EAN lookup service and writes the results back to the wawi
 * database. OnCreate must run before Apply, because it sets the active flag, the update interval
 * and the daily check timestamp that Apply reads. Apply decides for each article whether a lookup
 * is due and queries the service by EAN or, when the article has none, by name. verarbeiteResponse
 * fills only empty fields and appends description, attributes and search terms. SendToWawi then
 * saves article, description, manufacturer and attributes, while OpenEanResponse turns the
 * service's key=value text into an OpenEanProduct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using THersteller = Draderel.Wawi.JTL.Table.THersteller;
using TAttribut = Draderel.Wawi.JTL.Table.TAttribut;

namespace Draderel.Addon.Katalogdaten.openEan
{
    /// <summary>
    /// Parsed answer of an EAN query. Success stays NotFound unless the "error" line parses to the
    /// success value, and Result is only set in that case.
    /// </summary>
    public class OpenEanResponse
    {
        public SuccessValue Success { get; set; }
        public OpenEanProduct Result { get; set; }

        /// <summary>
        /// Empty answer with NotFound; Apply builds one of these to carry a name-search result into
        /// verarbeiteResponse.
        /// </summary>
        public OpenEanResponse()
        {
            Success = SuccessValue.NotFound;
        }

        public OpenEanResponse(string response)
        {
            // Only lines starting with one of these keys followed by "=" are kept; any other line
            // is ignored.
            List<string> attributes = new List<string>
                                          {
                                              "error",
                                              "name",
                                              "detailname",
                                              "vendor",
                                              "maincat",
                                              "subcat",
                                              "contents",
                                              "descr",
                                              "origin",
                                              "validated",
                                              "asin"
                                          };
            Dictionary<string, string> data = new Dictionary<string,string>();
            
            Success = SuccessValue.NotFound;
            var separatorCount = 0;
            try {
            
	            // The first "---" line is counted but still falls through to the key loop, where
	            // it matches nothing. The loop stops at the second one, so lines after it never
	            // reach the dictionary.
	            foreach (var line in Regex.Split(response, @"\r\n|\r|\n"))
	            {
	                if (line.Equals("---"))
	                {
	                    separatorCount++;
	                    if (separatorCount >= 2)
	                        break;
	                }
	
	                foreach (var attribute in attributes)
	                {
	                    var prefix = $"{attribute}=";
	                    if (line.StartsWith(prefix))
	                    {
	                        // Add throws on a key seen twice. The outer catch then logs it and
	                        // Success stays NotFound, even if "error" was already read. Replace
	                        // removes every occurrence of the prefix, not only the leading one.
	                        data.Add(attribute, line.Replace(prefix, string.Empty));
	                    }
	                }
	            }
	            // A missing "error" key or a non-numeric value throws here and is logged. Success
	            // then keeps NotFound, so no Result is built.
	            Success = (SuccessValue)Convert.ToInt16(data["error"]);
            }
            catch (Exception e) {
            	Log.Warning(e.Message);
            }
            
            if (Success == SuccessValue.Success)
            {
	            Result = new OpenEanProduct
		                        {
		                            Attribute = new List<string>()
		                        };
                try {
		            // Fields are filled from the collected pairs. If a later entry throws, the
		            // fields set before it remain in Result.
		            foreach (var entry in data)
		            {
		                switch (entry.Key)
		                {
		                    case "name":
		                        Result.Name = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                    case "detailname":
		                        Result.Detailname = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                    case "vendor":
		                        Result.Hersteller = WebUtility.HtmlDecode(entry.Value);
		                        // Only the text before the first comma is kept as manufacturer,
		                        // e.g. "Foo, Bar" becomes "Foo".
		                        if (Result.Hersteller.Contains(",")) {
		                        	Result.Hersteller = Result.Hersteller.Substring(0, Result.Hersteller.IndexOf(','));
		                        }
		                        break;
		                    case "maincat":
		                        Result.Kategorie = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                    case "subcat":
		                        Result.SubKategorie = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                    case "descr":
		                        Result.Beschreibung = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                    case "asin":
		                        Result.ASIN = WebUtility.HtmlDecode(entry.Value);
		                        break;
		                }
		                // contents is a sum of flags, taken apart from the largest down. For
		                // example, 37 passes the 32 check (BIO, leaving 5), then the 4 check
		                // (diätetisch, leaving 1), then the 1 check (laktosefrei). A non-numeric
		                // value throws and is logged by the catch below.
		                if (entry.Key.Equals("contents") && TextUtils.HasContent(entry.Value))
		                {
		                    var content = Convert.ToInt16(entry.Value);
		                    if (content >= 64)
		                    {
		                        Result.Attribute.Add("fair gehandeltes Produkt nach FAIRTRADE™-Standard");
		                        content -= 64;
		                    }
		                    if (content >= 32)
		                    {
		                        Result.Attribute.Add("BIO-Lebensmittel nach EU-Ökoverordnung");
		                        content -= 32;
		                    }
		                    if (content >= 16)
		                    {
		                        Result.Attribute.Add("fruktosefrei");
		                        content -= 16;
		                    }
		                    if (content >= 8)
		                    {
		                        Result.Attribute.Add("glutenfrei");
		                        content -= 8;
		                    }
		                    if (content >= 4)
		                    {
		                        Result.Attribute.Add("diätetisches Lebensmittel");
		                        content -= 4;
		                    }
		                    if (content >= 2)
		                    {
		                        Result.Attribute.Add("koffeeinfrei");
		                        content -= 2;
		                    }
		                    if (content >= 1)
		                    {
		                        Result.Attribute.Add("laktosefrei");
		                    }
		                }
		            }
                }
		        catch(Exception e) {
		        	Log.Warning(e.Message);
		        }
            }
        }
    }

    /// <summary>
    /// Product data from one lookup. Attribute holds the texts decoded from the contents flags, and
    /// EAN is not set by OpenEanResponse.
    /// </summary>
    public class OpenEanProduct
    {
        public string EAN { get; set; }
        public string Name { get; set; }
        public string Detailname { get; set; }
        public string Hersteller { get; set; }
        public string Kategorie { get; set; }
        public string SubKategorie { get; set; }
        public string Beschreibung { get; set; }
        public string ASIN { get; set; }
        public List<string> Attribute { get; set; }
    }

    public class OpenEanConnector : KatalogDatenConnector
    {
        /// <summary>
        /// Set in OnCreate from the shop setting, or forced on by DEBUG; when false Apply does
        /// nothing.
        /// </summary>
        public bool openEanActive;
        /// <summary>
        /// Defaults to five days ago, so without a stored value the daily guard in Apply lets
        /// lookups through.
        /// </summary>
        public DateTime openEanLastCheck = DateTime.Now.AddDays(-5);
        private string updateIntervall;
        private const string userID = "YOUR_OPENEAN_QUERY_ID";
        /// <summary>
        /// Name of the article attribute that stores the date of the last lookup as dd.MM.yyyy.
        /// verarbeiteResponse writes it, and HasProduktDatenblatt reads it.
        /// </summary>
        private const string attributLastUse = "unicorn|Katalogdaten|last update O";
        
        private bool DEBUG = false;

        public OpenEanConnector(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
        }

        public override void OnCreate(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            base.OnCreate(wawi, unicorn);
            // updateIntervall falls back to "month" when the setting is null.
            openEanActive = DEBUG || shopSettings.Katalogdaten;
            updateIntervall = shopSettings.OpenEanUpdateIntervall ?? "month";

            var openEanLastCheckString = shopSettings.OpenEanLastCheck;
            if (openEanLastCheckString.HasContent())
            {
                openEanLastCheck = DateTime.Parse(openEanLastCheckString);
            }
            if (openEanActive)
            {
                // When the stored check is at least a day old, the current time is saved to the
                // settings. The field itself keeps the old value, so Apply still runs in this
                // pass, while the next OnCreate within a day reads the new time and Apply skips.
                if (openEanLastCheck <= DateTime.Now.AddDays(-1))
                {
                    ShopSettings settings = SettingsConnector.LoadSettings(unicorn, shop, false);
                    settings.OpenEanLastCheck = DateTime.Now.ToString();
                    SettingsConnector.SaveSettings(unicorn, typeof(OpenEanConnector).Name, shop, settings, false);
                }
            }
            // DEBUG resets the timestamp after the settings step, so the daily guard in Apply
            // never blocks.
            if (DEBUG)
            {
                openEanLastCheck = DateTime.Now.AddDays(-5);
            }
        }

        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            if (!openEanActive)
                return;
            // Skips all lookups when the last check lies within the past day.
            if(openEanLastCheck >= DateTime.Now.AddDays(-1))
                return;
            
            // Only articles without a recent lookup date, as judged by HasProduktDatenblatt, are
            // queried.
            if (!HasProduktDatenblatt(wawi, artikel))
            {
                if (artikel.Ean != null && artikel.Ean.HasContent())
                {
                    Log.Info("Get openEAN Data for Artikel: " + artikel.Name + " / EAN: " + artikel.Ean);
                    var openEanResponse = Request(artikel.Ean);
                    if (openEanResponse.Success == SuccessValue.Success)
                    {
                        artikel = verarbeiteResponse(wawi, artikel, openEanResponse);
                        SendToWawi(wawi, artikel);
                    }
                }
                else
                {
                    Log.Info("Get openEAN Data for Artikel: " + artikel.Name);
                    // Without an EAN the article name is sent as a search. The result is copied
                    // into an OpenEanResponse so the same processing path can be used.
                    var openEanResponseEan = RequestEan(artikel.Name);
                    if (openEanResponseEan.Success == SuccessValue.Success)
                    {
                        OpenEanResponse openEanResponse = new OpenEanResponse();
                        openEanResponse.Success = openEanResponseEan.Success ;
                        openEanResponse.Result = openEanResponseEan.Result;
                        artikel = verarbeiteResponse(wawi, artikel, openEanResponse);
                        SendToWawi(wawi, artikel);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the article in place and also returns it. Name, manufacturer, ASIN, EAN and an
        /// empty description are only filled when empty, so existing data is never overwritten. The
        /// lookup date is written to the wawi here, before SendToWawi runs.
        /// </summary>
        private Artikel verarbeiteResponse(DatabaseConnector wawi, Artikel artikel, OpenEanResponse openEanResponse)
        {
            if (!artikel.Hersteller.Name.HasContent())
            {
                artikel.Hersteller.Name = openEanResponse.Result.Hersteller ?? string.Empty;
                Log.Info("got new hersteller data for {0}: {1}", 
                            artikel.Name,
                            openEanResponse.Result.Hersteller
                            );
            }
            if (!artikel.Name.HasContent())
            {
                // An empty but non-null Detailname wins over Name, since ?? only skips null.
                artikel.Name = openEanResponse.Result.Detailname ?? openEanResponse.Result.Name ?? string.Empty;
                Log.Info("got new name data for {0}: {1}", 
                            artikel.Name,
                            openEanResponse.Result.Detailname ?? openEanResponse.Result.Name
                            );
            }
            if (!artikel.Asin.HasContent())
            {
                artikel.Asin = openEanResponse.Result.ASIN;
                Log.Info("got new asin data for {0}: {1}", 
                            artikel.Name,
                            openEanResponse.Result.ASIN
                            );
            }
            if (!artikel.Ean.HasContent())
            {
                artikel.Ean = openEanResponse.Result.EAN;
                Log.Info("got ean for {0}: {1}", 
                            artikel.Name,
                            openEanResponse.Result.EAN
                            );
            }
            if (!artikel.Beschreibung.HasContent())
            {
                artikel.Beschreibung = WebUtility.HtmlEncode(openEanResponse.Result.Beschreibung);
                Log.Info("got new description data for {0}: {1}",
                            artikel.Name,
                            openEanResponse.Result.Beschreibung
                            );
            }
            else
            {
                var beschreibungHtml = WebUtility.HtmlEncode(openEanResponse.Result.Beschreibung ?? string.Empty);
                // The service text is appended only when the current description does not already
                // contain it. Both sides are first lowercased, trimmed and normalised for special
                // characters and umlauts, so "Müsli" and "MÜSLI " count as already present.
                if (!TextUtils.ConvertUmlaute(HtmlUtils.convertSonderzeichen(artikel.Beschreibung.ToLower().Trim())).Contains(TextUtils.ConvertUmlaute(HtmlUtils.convertSonderzeichen(beschreibungHtml.ToLower().Trim()))))
                {
                    artikel.Beschreibung += "<br><br>" + beschreibungHtml;
                    Log.Info("updated description data for {0}: {1}",
                                artikel.Name,
                                openEanResponse.Result.Beschreibung
                                );
                }
            }
            
            // Each decoded flag becomes an attribute with the value "ja". An exception from Add is
            // swallowed, so that attribute is just dropped.
            foreach (var eanAttribut in openEanResponse.Result.Attribute) {
            	ArtikelAttribut attribut = new ArtikelAttribut();
            	attribut.Titel = eanAttribut;
            	attribut.Wert = "ja";
            	try {
            		artikel.ArtikelAttribute.Add(attribut);
            		Log.Info("got new attribute data for {0}: {1}",
		                artikel.Name,
		                eanAttribut
		                );
            	}
            	catch (Exception) {
            	}
            }
            
            TArtikelAttribute attributeLastAccess = null;
            try {
                attributeLastAccess = wawi.Select<TArtikelAttribute>()
                                                    .Where(TArtikelAttribute.Columns.AnCustArtikel, artikel.WawiId)
                                                    .Where(TArtikelAttribute.Columns.CName, attributLastUse)
                                                    .ExecuteFirst();
            } catch (Exception e) {
                Log.Warning(e.Message);
            }
            // Creates the lookup-date attribute on the first lookup and updates its date
            // afterwards. If the select threw, the null result leads to an insert.
            if (attributeLastAccess == null) {
            	attributeLastAccess = new TArtikelAttribute{
									Artikel = Convert.ToInt32(artikel.WawiId),
									Name = attributLastUse,
									Value = DateTime.Now.ToString("dd.MM.yyyy")
								};
            	wawi.Insert(attributeLastAccess);
            } else {
            	attributeLastAccess.Value = DateTime.Now.ToString("dd.MM.yyyy");
            	wawi.Update(attributeLastAccess).Execute();
            }

            if (openEanResponse.Result.Kategorie.HasContent())
            {
                // Category and subcategory are appended to the search terms with commas removed
                // and a single space as separator.
                artikel.Suchbegriffe += (artikel.Suchbegriffe.HasContent() ? " " : string.Empty) + openEanResponse.Result.Kategorie.Replace(",", string.Empty);
            }

            if (openEanResponse.Result.SubKategorie.HasContent())
            {
                artikel.Suchbegriffe += (artikel.Suchbegriffe.HasContent() ? " " : string.Empty) + openEanResponse.Result.SubKategorie.Replace(",", string.Empty);
            }
            return artikel;
        }

        /// <summary>
        /// Each database step has its own catch that only logs. A failed step therefore does not
        /// stop the later ones, and the article, manufacturer and attributes can end up partly
        /// saved.
        /// </summary>
        private void SendToWawi(DatabaseConnector wawi, Artikel artikel)
        {
            TArtikel wawiArtikel = new TArtikel();
            try {
                wawiArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.Id, artikel.WawiId).ExecuteFirst();
            }
            catch(Exception e) {  Log.Warning(e.Message); }
            if (wawiArtikel != null)
            {
                // Falls back to a new description row when the article has none yet. That row is
                // written through the text procedure in the standard language, because a generic
                // insert would give it a new key instead of the article's.
                TArtikelBeschreibung beschreibung = wawi.Select<TArtikelBeschreibung>().Where(TArtikelBeschreibung.Columns.KArtikel, wawiArtikel.Id).ExecuteFirst() ?? new TArtikelBeschreibung();

                beschreibung.Name = artikel.Name;
                wawiArtikel.Barcode = artikel.Ean;
                wawiArtikel.Suchbegriffe = artikel.Suchbegriffe;
                wawiArtikel.ASIN = artikel.Asin;
                beschreibung.Beschreibung = artikel.Beschreibung;
                wawiArtikel.Mod = DateTime.Now;

                try
                {
                    wawi.Save(wawiArtikel);
                    // A description row that was found belongs to the article and is saved
                    // directly; a new row has a different Artikel value and takes the text path
                    // below.
                    if (beschreibung.Artikel == wawiArtikel.Id)
                        wawi.Save(beschreibung);
                    else
                    {
                        var standard = Draderel.Wawi.JTL.NewTable.TSpracheUsed.GetStandard(wawi);
                        TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Name, artikel.Name);
                        TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Beschreibung, artikel.Beschreibung);
                    }
                    // The change is logged only when the saves above did not throw.
                    TLog.ArticleChanged(wawi, artikel, "(Katalogdaten)");
                }
                catch (Exception e) { Log.Warning(e.Message); }
            }

            // When the lookup throws, the empty placeholder object stays non-null, so no new
            // manufacturer row is created.
            THersteller hersteller = new THersteller();
            try {
               hersteller = wawi.Select<THersteller>()
                                            .Where(THersteller.Columns.CName, artikel.Hersteller.Name)
                                            .ExecuteFirst();
            }
            catch(Exception e) { Log.Warning(e.Message); }
            if (hersteller == null)
            {
                hersteller = new THersteller();
                hersteller.Name = artikel.Hersteller.Name;
                try {
                    wawi.Save(hersteller);
                }
                catch(Exception e) { Log.Warning(e.Message); }
            }
            // The found or new manufacturer is then linked to the article.
            if (wawiArtikel != null && hersteller.Name.HasContent())
            {
                wawiArtikel.Hersteller = Convert.ToInt32(hersteller.Id);
                try {
                    wawi.Save(wawiArtikel);
                }
                catch(Exception e) { Log.Warning(e.Message); }
            }

            foreach (ArtikelAttribut attribute in artikel.ArtikelAttribute)
            {
                // Titles are cut to 44 characters, and the lookup below uses the cut title so
                // later runs find the same row. "fair gehandeltes Produkt nach
                // FAIRTRADE™-Standard" has 49 characters and is stored as "fair gehandeltes
                // Produkt nach FAIRTRADE™-Sta".
                attribute.Titel = attribute.Titel.Length > 44 ? attribute.Titel.Substring(0, 44) : attribute.Titel;
                TAttribut artikelAttribut = new TAttribut();
                // If this select throws, artikelAttribut stays a new non-null object and goes down
                // the existing-attribute path.
                try {
                    artikelAttribut = wawi.Select<TAttribut>()
                                                .Where(TAttribut.Columns.KArtikel, artikel.WawiId)
                                                .Where(TAttribut.Columns.CName, attribute.Titel)
                                                .ExecuteFirst();
                }
                catch(Exception e) { Log.Warning(e.Message); }
                // No attribute with this name exists for the article. A text row is saved and then
                // fetched back by its Id, and the new attribute links to that Id.
                if (artikelAttribut == null)
                {
                    TTextattr newTextattr = new TTextattr();
                    newTextattr.Value = attribute.Wert;
                    try {
                        wawi.Save(newTextattr);
                    }
                    catch(Exception e) { Log.Warning(e.Message); }
                    TTextattr savedTextattr = new TTextattr();
                    try {
                        savedTextattr = wawi.Select<TTextattr>().Where(TTextattr.Columns.Id, newTextattr.Id).ExecuteFirst();
                    }
                    catch(Exception e) {Log.Warning(e.Message); }
                    if (savedTextattr != null)
                    {
                        TAttribut tArtikelAttribut = new TAttribut();
                        tArtikelAttribut.Artikel = artikel.WawiId;
                        tArtikelAttribut.Name = attribute.Titel;
                        tArtikelAttribut.Text = savedTextattr.Id;
                        try {
                            wawi.Save(tArtikelAttribut);
                        }
                        catch (Exception e) { Log.Warning(e.Message); }
                    }
                    continue;
                }
                
                // Existing attribute: its text row is looked up by the key the attribute points
                // to, and that row's value is overwritten.
                TTextattr artikelTextattr = new TTextattr();
                try {
                    artikelTextattr = wawi.Select<TTextattr>().Where(TTextattr.Columns.KTextattr, artikelAttribut.Text).ExecuteFirst();
                }
                catch(Exception e) {Log.Warning(e.Message); }
                if (artikelTextattr != null)
                {
                    artikelTextattr.Value = attribute.Wert;
                    try {
                        wawi.Save(artikelTextattr);
                    }
                    catch(Exception e) { Log.Warning(e.Message);}
                    continue;
                }

                // Existing attribute whose text row is gone: a fresh text row is saved, and the
                // attribute is pointed at it with String set to 0.
                TTextattr replacementTextattr = new TTextattr();
                replacementTextattr.Value = attribute.Wert;
                try {
                    wawi.Save(replacementTextattr);
                }
                catch(Exception e) {Log.Warning(e.Message); }
                TTextattr savedReplacementTextattr = new TTextattr();
                try {
                    savedReplacementTextattr = wawi.Select<TTextattr>().Where(TTextattr.Columns.Id, replacementTextattr.Id).ExecuteFirst();
                }
                catch(Exception e) { Log.Warning(e.Message); }

                if (savedReplacementTextattr != null)
                {
                    artikelAttribut.Text = savedReplacementTextattr.Id;
                    artikelAttribut.String = 0;
                    try {
                        wawi.Save(artikelAttribut);
                    }
                    catch(Exception e) {Log.Warning(e.Message); }
                }
            }
        }

        /// <summary>
        /// True means the article was looked up recently enough to be skipped. Without the
        /// lookup-date attribute the result is false, and so is an interval text matching none of
        /// the cases, so such articles are queried on every allowed run.
        /// </summary>
        private bool HasProduktDatenblatt(DatabaseConnector wawi, Artikel artikel)
        {
            TArtikelAttribute attributeLastAccess = new TArtikelAttribute();
            try {
                attributeLastAccess = wawi.Select<TArtikelAttribute>()
                                                    .Where(TArtikelAttribute.Columns.AnCustArtikel, artikel.WawiId)
                                                    .Where(TArtikelAttribute.Columns.CName, attributLastUse)
                                                    .ExecuteFirst();
            } catch (Exception e) {
                Log.Warning(e.Message);
            }
            if (attributeLastAccess != null) {
            	DateTime lastAccess = DateTime.Now;;
            	try {    
                    // An unreadable date leaves lastAccess at now, which makes every interval case
                    // below count as fresh.
                    lastAccess = DateTime.ParseExact(attributeLastAccess.Value, "dd.MM.yyyy", null);
                } catch (Exception e) {
                	Log.Warning(e.Message);             
                }
                // Both English and German interval names are accepted, compared in lower case.
                // With "month" and a last lookup on 15.01, the article counts as fresh until 15.02
                // at the same time of day.
                switch (updateIntervall.ToLower()) {
                	case "never":
                	case "einmalig":
                		// With a one-time interval, any existing lookup date blocks further
                		// queries.
                		return true;
                	case "day":
                	case "täglich":
                		return lastAccess.AddDays(1) >= DateTime.Now;
                	case "week":
                	case "wöchentlich":
                		return lastAccess.AddDays(7) >= DateTime.Now;
                	case "month":
                	case "monatlich":
                		return lastAccess.AddMonths(1) >= DateTime.Now;
                	case "year":
                	case "jährlich":
                		return lastAccess.AddYears(1) >= DateTime.Now;
                }
            }
            return false;
        }
        /// <summary>
        /// Queries the service by EAN and decodes the body as ISO-8859-1; the parsing and success
        /// check happen in OpenEanResponse.
        /// </summary>
        private OpenEanResponse Request(string ean)
        {
            var responseString =
				HttpUtils.Get("http://openean.kaufkauf.net/?ean=" + ean +
				              "&cmd=query" +
							  "&queryid=" + userID,
					 Encoding.GetEncoding("ISO-8859-1"), false);

            return new OpenEanResponse(responseString);
        }
        /// <summary>
        /// Searches by article name. Control characters are stripped first, then the name is
        /// URL-encoded with the system default encoding and passed through FixEncode before it goes
        /// into the query string.
        /// </summary>
        private OpenEanResponseEan RequestEan(string artikel)
        {
            var responseString =
            	HttpUtils.Get("http://www.opengtindb.org/rev.php" +
            				  "?queryid=" + userID +
            				  "&cmd=search" +
            				  "&product=" + HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters(artikel), Encoding.Default)),
					 Encoding.GetEncoding("ISO-8859-1"), false);

            return new OpenEanResponseEan(responseString);
        }
    }
}
