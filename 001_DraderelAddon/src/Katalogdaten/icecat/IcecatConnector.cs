/*
 * Looks up product catalog data on the Icecat XML server for one article, by EAN or by MPN plus
 * manufacturer name, merges the reply into the article and writes it into the wawi database.
 * OnCreate must run before Apply: it fills the credential, language, interval and flag fields that
 * Apply and the helpers read, and stores a new last-check time in the unicorn settings. Apply
 * skips articles whose per-article date stamp is still within the update interval, then tries
 * requests until one succeeds. VerarbeiteResponse merges names, codes, pictures, texts and
 * features into the Artikel and stamps the date, and SendToWawi saves article, description,
 * manufacturer, attributes and pictures. Request builds the query, HttpGet fetches it, and
 * DownloadRemoteImageFile fetches each picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using THersteller = Draderel.Wawi.JTL.Table.THersteller;
using TAttribut = Draderel.Wawi.JTL.Table.TAttribut;

namespace Draderel.Addon.Katalogdaten.icecat
{
    public class IcecatConnector : KatalogDatenConnector
    {
        /// <summary>
        /// Account used for the server request when both values are non-empty; otherwise Request
        /// falls back to the NormalUsername and NormalPassword constants.
        /// </summary>
        string fullUsername;
        string fullPassword;
        string preferredLanguage;
        string updateIntervall;

        const string NormalUsername = "ICECAT_USERNAME";
        const string NormalPassword = "ICECAT_PASSWORD";

        /// <summary>
        /// OnCreate sets all four flags from the single Katalogdaten setting. icecatActive gates
        /// Apply as a whole; the other three decide whether VerarbeiteResponse and SendToWawi
        /// handle descriptions, attributes and pictures.
        /// </summary>
        public bool icecatActive = false;
        public bool icecatActiveDescription = false;
        public bool icecatActiveAttribute = false;
        public bool icecatActivePicture = false;

        /// <summary>
        /// Defaults to five days back, so when no last-check time is stored, both the save in
        /// OnCreate and the gate in Apply treat the check as overdue.
        /// </summary>
        public DateTime icecatLastCheck = DateTime.Now.AddDays(-5);

        public IcecatConnector(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings) { }

        public override void OnCreate(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            base.OnCreate(wawi, unicorn);
            
            fullUsername = shopSettings.IcecatFullUsername;
            fullPassword = shopSettings.IcecatFullPassword;

            // A missing setting gives "de", and "german" in any letter case is mapped to "de"; any
            // other value is sent to the server unchanged as the lang parameter.
            preferredLanguage = shopSettings.IcecatPreferedLanguage ?? "de";
            if (preferredLanguage.ToLower().Equals("german"))
            {
                preferredLanguage = "de";
            }

            // Read by hasProduktDatenblatt, which accepts the English or German names
            // case-insensitively; a missing setting means monthly.
            updateIntervall = shopSettings.IcecatUpdateIntervall ?? "month"; //  "never" , "day", "week", "month", "year"

            icecatActive = shopSettings.Katalogdaten;
            icecatActiveDescription = shopSettings.Katalogdaten;
            icecatActiveAttribute = shopSettings.Katalogdaten;
            icecatActivePicture = shopSettings.Katalogdaten;

            // The stored text is parsed with DateTime.Parse in the current culture, matching the
            // DateTime.Now.ToString() written below; text in another format makes Parse throw and
            // OnCreate fail.
            string lastCheck = shopSettings.IcecatLastCheck;
            if (lastCheck.HasContent())
            {
                icecatLastCheck = DateTime.Parse(lastCheck);
            }

            if (icecatActive)
            {
                // When the last check is a day or more old, the current time is saved to the
                // unicorn settings for the next start, while the icecatLastCheck field keeps the
                // old value. With a last check three days ago, this run saves now and Apply still
                // works; with one two hours ago nothing is saved and Apply returns at once.
                if (icecatLastCheck <= DateTime.Now.AddDays(-1))
                {
                    ShopSettings unicornSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
                    unicornSettings.IcecatLastCheck = DateTime.Now.ToString();
                    SettingsConnector.SaveSettings(unicorn, typeof(IcecatConnector).Name, shop, unicornSettings, false);
                }
            }

        }

        /// <summary>
        /// Tries up to four requests in order: EAN in the preferred language, EAN in English, MPN
        /// with manufacturer name in the preferred language, MPN in English. The English retries
        /// happen only when the preferred language is not "en", the MPN steps only when Mpn and
        /// Hersteller are set, and the first response with Success ends the chain after its data is
        /// merged and saved.
        /// </summary>
        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {

            if (!icecatActive || icecatLastCheck >= DateTime.Now.AddDays(-1))
            {
                return;
            }


            // Produktdatenblatt gibt es schon?
            if (!hasProduktDatenblatt(wawi, artikel))
            {

                // At least one lookup key must exist: an EAN, or an MPN together with a
                // manufacturer object whose Name is sent as the vendor.
                if (artikel.Ean.HasContent() || (artikel.Mpn.HasContent() && artikel.Hersteller != null))
                {
                    // GetRequest
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    IcecatResponse icecatResponse;

                    // EAN comes first; the MPN path runs only when there is no EAN or both EAN
                    // attempts fail.
                    if (artikel.Ean.HasContent())
                    {
                        Log.Info("Get icecat Data for Artikel: " + artikel.Name + " / EAN: " + artikel.Ean);
                        parameters["ean_upc"] = artikel.Ean;
                        parameters["lang"] = preferredLanguage;

                        // Request
                        icecatResponse = Request(parameters);

                        // Daten verarbeiten
                        if (icecatResponse.Success == SuccessValue.Success)
                        {
                            // VerarbeiteResponse changes and returns the same Artikel and has
                            // already saved the date stamp by the time SendToWawi writes the rest.
                            artikel = VerarbeiteResponse(wawi, artikel, icecatResponse);
                            SendToWawi(wawi, artikel);
                            return;
                        }
                        else
                        {                       
                            // The English retry reuses the same dictionary with only lang changed,
                            // so the EAN key is sent again.
                            if (!preferredLanguage.Equals("en"))
                            {
                                parameters["lang"] = "en";
                                icecatResponse = Request(parameters);
                                if (icecatResponse.Success == SuccessValue.Success)
                                {
                                    artikel = VerarbeiteResponse(wawi, artikel, icecatResponse);
                                    SendToWawi(wawi, artikel);
                                    return;
                                }
                            }
                        }

                        // clear
                        parameters = new Dictionary<string, object>();
                    }

                    // The dictionary is empty here, either fresh or replaced after the EAN
                    // attempts, so this query carries only prod_id, vendor and lang and no EAN
                    // key.
                    if (artikel.Mpn.HasContent() && artikel.Hersteller != null)
                    {
                        Console.WriteLine("Get icecat Data for Artikel: " + artikel.Name + " / MPN: " + artikel.Mpn + " Producer: " + artikel.Hersteller.Name);
                        parameters["prod_id"] = artikel.Mpn;
                        parameters["vendor"] = artikel.Hersteller.Name;
                        parameters["lang"] = preferredLanguage;

                        // Request
                        icecatResponse = Request(parameters);

                        // Daten verarbeiten
                        if (icecatResponse.Success == SuccessValue.Success)
                        {
                            artikel = VerarbeiteResponse(wawi, artikel, icecatResponse);
                            SendToWawi(wawi, artikel);
                            return;
                        }
                        else
                        {
                           if (!preferredLanguage.Equals("en"))
                            {
                                parameters["lang"] = "en";
                                icecatResponse = Request(parameters);
                                if (icecatResponse.Success == SuccessValue.Success)
                                {
                                    artikel = VerarbeiteResponse(wawi, artikel, icecatResponse);
                                    SendToWawi(wawi, artikel);
                                    return;
                                }
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Name of the per-article attribute holding the date of the last successful fetch as
        /// "dd.MM.yyyy"; VerarbeiteResponse writes it and hasProduktDatenblatt reads it, so both
        /// must keep the same name and format.
        /// </summary>
        const string attributLastUse = "unicorn|Katalogdaten|last update I";

        /// <summary>
        /// Returns true when the article's data is still current and Apply should skip it. No stamp
        /// means false; with a stamp the interval decides: for "week" a stamp eight days old puts
        /// lastUse plus seven days before now, giving false and a new fetch, while a stamp three
        /// days old gives true. An interval not in the switch also yields false, so such an article
        /// is fetched on each run.
        /// </summary>
        private bool hasProduktDatenblatt(DatabaseConnector wawi, Artikel artikel)
        {
            TArtikelAttribute artikelAttribut = new TArtikelAttribute();
            try
            {
                artikelAttribut = wawi.Select<TArtikelAttribute>()
               .Where(TArtikelAttribute.Columns.Artikel, artikel.WawiId)
               .Where(TArtikelAttribute.Columns.Name, attributLastUse)
               .ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }

            if (artikelAttribut != null)
            {
                // If the stamp cannot be parsed, lastUse stays at now, so every interval case
                // returns true and the article counts as current.
                DateTime lastUse = DateTime.Now;

                try
                {
                    lastUse = DateTime.ParseExact(artikelAttribut.Value, "dd.MM.yyyy", null);
                }
                catch (Exception e)
                {
                    Log.Warning(e.Message);
                }

                // ToLower makes the match case-insensitive, so "Week" and "WÖCHENTLICH" both
                // select the weekly case; "never" and "einmalig" skip the article for good once a
                // stamp exists.
                switch (updateIntervall.ToLower())
                {
                    case "never":
                    case "einmalig":
                        return true;
                    case "day":
                    case "täglich":
                        return lastUse.AddDays(1) >= DateTime.Now;
                    case "week":
                    case "wöchentlich":
                        return lastUse.AddDays(7) >= DateTime.Now;
                    case "month":
                    case "monatlich":
                        return lastUse.AddMonths(1) >= DateTime.Now;
                    case "year":
                    case "jährlich":
                        return lastUse.AddYears(1) >= DateTime.Now;
                }

            }

            return false;
        }

        /// <summary>
        /// Writes the merged Artikel into the wawi tables: article codes and texts, the
        /// manufacturer link, text attributes and pictures. Expects artikel.Hersteller to be set,
        /// since its Name is read directly.
        /// </summary>
        private void SendToWawi(DatabaseConnector wawi, Artikel artikel)
        {
            TArtikel wArt = new TArtikel();
            try
            {
                wArt = wawi.Select<TArtikel>()
                   .Where(TArtikel.Columns.Id, artikel.WawiId)
                   .ExecuteFirst();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }

            // The description row is only loaded when the article exists; a new
            // TArtikelBeschreibung is used only as a placeholder, because nothing is saved when
            // wArt is null. When the article has no description row yet, the texts are written
            // through the text procedure in the standard language, because a generic insert would
            // give the row a new key instead of the article's.
            TArtikelBeschreibung wArtDes = (wArt != null ? wawi.Select<TArtikelBeschreibung>()
               .Where(TArtikelBeschreibung.Columns.KArtikel, wArt.Id)
               .ExecuteFirst() : null) ?? new TArtikelBeschreibung();

            // Article fields are written only when the article row was found; the manufacturer,
            // attribute and picture steps below run either way.
            if(wArt != null)
            {
                wArtDes.Name = artikel.Name;
                // HAN and Barcode take the merged Mpn and Ean, which VerarbeiteResponse has set to
                // the server's values.
                wArt.HAN = artikel.Mpn;
                wArt.Barcode = artikel.Ean;
                wArt.Mod = DateTime.Now;
                if (icecatActiveDescription)
                {
                    wArtDes.Beschreibung = artikel.Beschreibung;
                    wArtDes.KurzBeschreibung = artikel.KurzBeschreibung;
                }

                wawi.Save(wArt);
                if (wArtDes.Artikel == wArt.Id)
                    wawi.Save(wArtDes);
                else
                {
                    var standard = Draderel.Wawi.JTL.NewTable.TSpracheUsed.GetStandard(wawi);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Name, wArtDes.Name);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.Beschreibung, wArtDes.Beschreibung);
                    TArtikelBeschreibung.InsertOrUpdateText(wawi, artikel, standard, ArtikelBeschreibungType.KurzBeschreibung, wArtDes.KurzBeschreibung);
                }

                TLog.ArticleChanged(wawi, artikel, "(Katalogdaten)");
            }


            // Hersteller speichern
            THersteller wHersteller = new THersteller();
            // The manufacturer is matched by exact name; when none matches, a row holding just
            // this name is created, and the link below reads the Id of that saved object.
            try
            {
                wHersteller = wawi.Select<THersteller>()
                   .Where(THersteller.Columns.Name, artikel.Hersteller.Name)
                   .ExecuteFirst();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }

            if (wHersteller == null)
            {
                THersteller temp = new THersteller();
                temp.Name = artikel.Hersteller.Name;
                wawi.Save(temp);
                wHersteller = temp;
            }

            // The found or new manufacturer is then linked to the article.
            if (wArt != null && wHersteller.Name.HasContent())
            {
                wArt.Hersteller = Convert.ToInt32(wHersteller.Id);
                wawi.Save(wArt);
            }

            // Attributes are matched per article by title; an existing one gets its text value
            // updated, a new one gets a text row plus a link row.
            if (icecatActiveAttribute)
            {
                foreach (ArtikelAttribut attribut in artikel.ArtikelAttribute)
                {
                    // Titles are cut to 44 characters before the lookup, so a 50-character title
                    // is searched and stored as its first 44 characters and later runs find the
                    // same row.
                    attribut.Titel = attribut.Titel.Length > 44 ? attribut.Titel.Substring(0, 44) : attribut.Titel;


                    TAttribut wAttribut = new TAttribut();
                    try
                    {
                        wAttribut = wawi.Select<TAttribut>()
                           .Where(TAttribut.Columns.Artikel, artikel.WawiId)
                           .Where(TAttribut.Columns.Name, attribut.Titel)
                           .ExecuteFirst();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex.Message);
                    }

                    // New attribute: the text value is saved first and then read back by its
                    // Id, which is linked to a new TAttribut row for the article.
                    if (wAttribut == null)
                    {
                        TTextattr textAttribut = new TTextattr();
                        textAttribut.Value = attribut.Wert;
                        wawi.Save(textAttribut);

                        TTextattr ntextAttribut = new TTextattr();
                        try
                        {
                            ntextAttribut = wawi.Select<TTextattr>()
                              .Where(TTextattr.Columns.Id, textAttribut.Id)
                              .ExecuteFirst();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex.Message);
                        }

                        // If the text row cannot be read back, no attribute row is created and the
                        // saved text row stays unlinked.
                        if (ntextAttribut != null)
                        {
                            TAttribut temp = new TAttribut();
                            temp.Artikel = artikel.WawiId;
                            temp.Name = attribut.Titel;
                            temp.Text = ntextAttribut.Id;
                            wawi.Save(temp);
                        }
                    }
                    else
                    {
                        TTextattr wTextAttribut = new TTextattr();
                        try
                        {
                            wTextAttribut = wawi.Select<TTextattr>()
                               .Where(TTextattr.Columns.Id, wAttribut.Text)
                               .ExecuteFirst();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex.Message);
                        }

                        // The linked text row exists, so only its value is replaced and the
                        // attribute row itself is left as it is.
                        if (wTextAttribut != null)
                        {
                            wTextAttribut.Value = attribut.Wert;
                            wawi.Save(wTextAttribut);
                        }
                        else
                        {
                            // The attribute points to a text row that is not found, so a new text
                            // row is created and the attribute is relinked to it with String set
                            // to 0.
                            TTextattr textAttribut = new TTextattr();
                            textAttribut.Value = attribut.Wert;
                            wawi.Save(textAttribut);

                            TTextattr ntextAttribut = new TTextattr();
                            try
                            {
                                ntextAttribut = wawi.Select<TTextattr>()
                                  .Where(TTextattr.Columns.Id, textAttribut.Id)
                                  .ExecuteFirst();
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex.Message);
                            }

                            if (ntextAttribut != null)
                            {
                                wAttribut.Text = ntextAttribut.Id;
                                wAttribut.String = 0;
                                wawi.Save(wAttribut);
                            }
                        }
                    }
                }
            }
            // Each picture gathered by VerarbeiteResponse is inserted unless its download gave no
            // bytes or the article already has a picture of the same Size in KiB; two different
            // pictures both of 146 KiB end with only the first stored.
            if (icecatActivePicture)
            {
                //Artikeldatei
                foreach (ArtikelBild file in artikel.ArtikelBilder)
                {
                    if (!(file.Image == null || file.Image.Length == 0) && wawi.Select<TArtikelBildFull>().Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId).Where(TArtikelBildFull.Columns.Size, Convert.ToInt32(file.Size)).ExecuteFirst() == null)
                    {
                        TArtikelBildFull temp = new TArtikelBildFull();

                        temp.Artikel = Convert.ToInt32(artikel.WawiId);
                        temp.Path = string.Empty;
                        temp.Pict = file.Image;
                        temp.Size = Convert.ToInt32(file.Size);
                        temp.DelInet = "N";
                        temp.Inet = "N";
                        temp.Mod = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        temp.MainArtikelBild = 0;

                        // Nr is the highest Position among the article's pictures plus one, so a
                        // maximum of 3 gives 4; a maximum of 0 or less gives 1. Convert.ToByte
                        // throws when the result exceeds 255.
                        if (wawi.Select<TArtikelBildFull>().Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId).ExecuteFirst() != null)
                        {
                            long maxPosition = wawi.AggregateFunction<TArtikelBildFull>(0).Max(TArtikelBildFull.Columns.Position)
                              .Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId)
                              .ExecuteInt64();

                            if (maxPosition > 0)
                            {
                                temp.Nr = Convert.ToByte(maxPosition + 1);
                            }
                            else
                            {
                                temp.Nr = 1;
                            }

                            // The picture takes the first of the slots "01" to "03" that no
                            // picture of the article holds yet, or none when all three are taken.
                            if (wawi.Select<TArtikelBildFull>().Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId).Where(TArtikelBildFull.Columns.InetPict, "01").ExecuteFirst() == null)
                            {
                                temp.InetPict = "01";
                            }
                            else if (wawi.Select<TArtikelBildFull>().Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId).Where(TArtikelBildFull.Columns.InetPict, "02").ExecuteFirst() == null)
                            {
                                temp.InetPict = "02";
                            }
                            else if (wawi.Select<TArtikelBildFull>().Where(TArtikelBildFull.Columns.IdArtikel, artikel.WawiId).Where(TArtikelBildFull.Columns.InetPict, "03").ExecuteFirst() == null)
                            {
                                temp.InetPict = "03";
                            }
                            else
                            {
                                temp.InetPict = string.Empty;
                            }
                        }
                        else
                        {
                            // First picture of the article: number 1 and slot "01".
                            temp.Nr = 1;
                            temp.InetPict = "01";
                        }

                        wawi.Insert(temp);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the body of the picture at uri, or null when the request throws, the status is
        /// not 200, 301 or 302, or the content type does not start with "image". A null result
        /// makes SendToWawi skip the picture.
        /// </summary>
        private byte[] DownloadRemoteImageFile(string uri)
        {
            Console.WriteLine("Download Artikelbild from " + uri);

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = ProxyUtils.DefaultProxy;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                Console.WriteLine("No Picture found on " + uri);
                return null;
            }

            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.MovedPermanently || response.StatusCode == HttpStatusCode.Found)
                if (response.ContentType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
                {
                    // The body is copied in 16 KiB chunks into memory until Read returns 0, then
                    // returned as one array.
                    byte[] buffer = new byte[16384];

                    using (Stream stream = response.GetResponseStream())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                            }

                            Console.WriteLine("Download finished");
                            return ms.ToArray();
                        }
                    }
                }

            Console.WriteLine("No Picture found on " + uri);
            return null;
        }

        /// <summary>
        /// Merges a successful response into the article and returns the same object. Name and
        /// manufacturer name are filled only when empty, MPN and EAN are replaced whenever they
        /// differ from the server's, and pictures, texts and features are added as the flags allow.
        /// It also saves the per-article date stamp that hasProduktDatenblatt checks.
        /// </summary>
        private Artikel VerarbeiteResponse(DatabaseConnector wawi, Artikel artikel, IcecatResponse icecatResponse)
        {
            if (!artikel.Name.HasContent())
            {
                artikel.Name = icecatResponse.Result.Name;
                Log.Info("got new name data for {0}: {1}", artikel.Name, icecatResponse.Result.Name);
            }
            // The manufacturer name is the title with the product name removed: title "Brand Model
            // X" and name "Model X" give "Brand " including the trailing space.
            if (!artikel.Hersteller.Name.HasContent())
            {
                artikel.Hersteller.Name = icecatResponse.Result.Title.Replace(icecatResponse.Result.Name, string.Empty);
                Log.Info("got new hersteller data for {0}: {1}", artikel.Name, icecatResponse.Result.Title.Replace(icecatResponse.Result.Name, string.Empty));
            }
            if (artikel.Mpn == null || !artikel.Mpn.Equals(icecatResponse.Result.ProdId))
            {
                artikel.Mpn = icecatResponse.Result.ProdId;
                Log.Info("got new mpn data for {0}: {1}", artikel.Name, icecatResponse.Result.ProdId);
            }
            if (artikel.Ean == null || !artikel.Ean.Equals(icecatResponse.Result.EAN))
            {
                artikel.Ean = icecatResponse.Result.EAN;
                Log.Info("got new ean data for {0}: {1}", artikel.Name, icecatResponse.Result.EAN);
            }

            if (icecatActivePicture)
            {

                // At most one main picture is taken: the first of HighPic, Pic500x500, LowPic and
                // ThumbPic whose URL is set and not "0" and whose size is above 0 and below
                // 2936013.
                if (icecatResponse.Result.HighPic.HasContent() && !icecatResponse.Result.HighPic.Equals("0")
                    && Convert.ToInt64(icecatResponse.Result.HighPicSize) > 0
                    && Convert.ToInt64(icecatResponse.Result.HighPicSize) < 2936013)
                {
                    Log.Info("got new picture for {0}", artikel.Name);
                    ArtikelBild tempFile = new ArtikelBild();
                    // Only a picture added to an empty list becomes visible and default; because
                    // the list grows with each Add, later pictures, gallery ones included, do not.
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        tempFile.AutoVisible = true;
                        tempFile.DefaultImage = true;
                    }
                    // Size is stored in KiB by integer division, so 150000 bytes give 146;
                    // SendToWawi compares this value to spot pictures already stored.
                    tempFile.Size = Convert.ToInt64(icecatResponse.Result.HighPicSize) / 1024;
                    tempFile.LastChange = DateTime.Now;
                    // The download runs at once; a failed one leaves Image null, yet the entry is
                    // still added and is then skipped in SendToWawi.
                    tempFile.Image = DownloadRemoteImageFile(icecatResponse.Result.HighPic);
                    tempFile.Url = icecatResponse.Result.HighPic;

                    artikel.ArtikelBilder.Add(tempFile);
                }
                else if (icecatResponse.Result.Pic500x500.HasContent() && !icecatResponse.Result.Pic500x500.Equals("0")
                        && Convert.ToInt64(icecatResponse.Result.Pic500x500Size) > 0
                        && Convert.ToInt64(icecatResponse.Result.Pic500x500Size) < 2936013)
                {
                    Log.Info("got new picture for {0}", artikel.Name);
                    ArtikelBild tempFile = new ArtikelBild();
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        tempFile.AutoVisible = true;
                        tempFile.DefaultImage = true;
                    }
                    tempFile.Size = Convert.ToInt64(icecatResponse.Result.Pic500x500Size) / 1024;
                    tempFile.LastChange = DateTime.Now;
                    tempFile.Image = DownloadRemoteImageFile(icecatResponse.Result.Pic500x500);
                    tempFile.Url = icecatResponse.Result.Pic500x500;

                    artikel.ArtikelBilder.Add(tempFile);
                }
                else if (icecatResponse.Result.LowPic.HasContent() && !icecatResponse.Result.LowPic.Equals("0")
                        && Convert.ToInt64(icecatResponse.Result.LowPicSize) > 0
                        && Convert.ToInt64(icecatResponse.Result.LowPicSize) < 2936013)
                {
                    Log.Info("got new picture for {0}", artikel.Name);
                    ArtikelBild tempFile = new ArtikelBild();
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        tempFile.AutoVisible = true;
                        tempFile.DefaultImage = true;
                    }
                    tempFile.Size = Convert.ToInt64(icecatResponse.Result.LowPicSize) / 1024;
                    tempFile.LastChange = DateTime.Now;
                    tempFile.Image = DownloadRemoteImageFile(icecatResponse.Result.LowPic);
                    tempFile.Url = icecatResponse.Result.LowPic;

                    artikel.ArtikelBilder.Add(tempFile);
                }
                else if (icecatResponse.Result.ThumbPic.HasContent() && !icecatResponse.Result.ThumbPic.Equals("0")
                        && Convert.ToInt64(icecatResponse.Result.ThumbPicSize) > 0
                        && Convert.ToInt64(icecatResponse.Result.ThumbPicSize) < 2936013)
                {
                    Log.Info("got new picture for {0}", artikel.Name);
                    ArtikelBild tempFile = new ArtikelBild();
                    if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                    {
                        tempFile.AutoVisible = true;
                        tempFile.DefaultImage = true;
                    }
                    tempFile.Size = Convert.ToInt64(icecatResponse.Result.ThumbPicSize) / 1024;
                    tempFile.LastChange = DateTime.Now;
                    tempFile.Image = DownloadRemoteImageFile(icecatResponse.Result.ThumbPic);
                    tempFile.Url = icecatResponse.Result.ThumbPic;

                    artikel.ArtikelBilder.Add(tempFile);
                }

                // Each gallery entry adds at most one picture, preferring Pic, then Pic500x500,
                // LowPic and ThumbPic, under the same checks as the main picture.
                foreach (Gallery galleryPicture in icecatResponse.Result.ProductGallery)
                {
                    if (galleryPicture.Pic.HasContent() && !galleryPicture.Pic.Equals("0")
                        && Convert.ToInt64(galleryPicture.Size) > 0
                        && Convert.ToInt64(galleryPicture.Size) < 2936013)
                    {
                        Log.Info("got new picture for {0}", artikel.Name);
                        ArtikelBild tempFile = new ArtikelBild();
                        if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                        {
                            tempFile.AutoVisible = true;
                            tempFile.DefaultImage = true;
                        }
                        tempFile.Size = Convert.ToInt64(galleryPicture.Size) / 1024;
                        tempFile.LastChange = DateTime.Now;
                        tempFile.Image = DownloadRemoteImageFile(galleryPicture.Pic);
                        tempFile.Url = galleryPicture.Pic;

                        artikel.ArtikelBilder.Add(tempFile);
                    }
                    else if (galleryPicture.Pic500x500.HasContent() && !galleryPicture.Pic500x500.Equals("0")
                            && Convert.ToInt64(galleryPicture.Pic500x500Size) > 0
                            && Convert.ToInt64(galleryPicture.Pic500x500Size) < 2936013)
                    {
                        Log.Info("got new picture for {0}", artikel.Name);
                        ArtikelBild tempFile = new ArtikelBild();
                        if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                        {
                            tempFile.AutoVisible = true;
                            tempFile.DefaultImage = true;
                        }
                        tempFile.Size = Convert.ToInt64(galleryPicture.Pic500x500Size) / 1024;
                        tempFile.LastChange = DateTime.Now;
                        tempFile.Image = DownloadRemoteImageFile(galleryPicture.Pic500x500);
                        tempFile.Url = galleryPicture.Pic500x500;

                        artikel.ArtikelBilder.Add(tempFile);
                    }
                    else if (galleryPicture.LowPic.HasContent() && !galleryPicture.LowPic.Equals("0")
                            && Convert.ToInt64(galleryPicture.LowSize) > 0
                            && Convert.ToInt64(galleryPicture.LowSize) < 2936013)
                    {
                        Log.Info("got new picture for {0}", artikel.Name);
                        ArtikelBild tempFile = new ArtikelBild();
                        if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                        {
                            tempFile.AutoVisible = true;
                            tempFile.DefaultImage = true;
                        }
                        tempFile.Size = Convert.ToInt64(galleryPicture.LowSize) / 1024;
                        tempFile.LastChange = DateTime.Now;
                        tempFile.Image = DownloadRemoteImageFile(galleryPicture.LowPic);
                        tempFile.Url = galleryPicture.LowPic;

                        artikel.ArtikelBilder.Add(tempFile);
                    }
                    else if (galleryPicture.ThumbPic.HasContent() && !galleryPicture.ThumbPic.Equals("0")
                            && Convert.ToInt64(galleryPicture.ThumbSize) > 0
                            && Convert.ToInt64(galleryPicture.ThumbSize) < 2936013)
                    {
                        Log.Info("got new picture for {0}", artikel.Name);
                        ArtikelBild tempFile = new ArtikelBild();
                        if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
                        {
                            tempFile.AutoVisible = true;
                            tempFile.DefaultImage = true;
                        }
                        tempFile.Size = Convert.ToInt64(galleryPicture.ThumbSize) / 1024;
                        tempFile.LastChange = DateTime.Now;
                        tempFile.Image = DownloadRemoteImageFile(galleryPicture.ThumbPic);
                        tempFile.Url = galleryPicture.ThumbPic;

                        artikel.ArtikelBilder.Add(tempFile);
                    }

                }
            }

            if (icecatActiveDescription)
            {
                // An existing text gets the server text appended after "<br><br>" only when it
                // does not already contain it, so repeated runs do not add it twice.
                if (!artikel.Beschreibung.HasContent())
                {
                    artikel.Beschreibung = icecatResponse.Result.LongDesc;
                    Log.Info("got new description data for {0}: {1}", artikel.Name, icecatResponse.Result.LongDesc);
                }
                else if (!artikel.Beschreibung.Contains(icecatResponse.Result.LongDesc))
                {
                    artikel.Beschreibung = artikel.Beschreibung + "<br><br>" + icecatResponse.Result.LongDesc;
                    Log.Info("updated description data for {0}: {1}", artikel.Name, icecatResponse.Result.LongDesc);
                }
                if (!artikel.KurzBeschreibung.HasContent())
                {
                    artikel.KurzBeschreibung = icecatResponse.Result.ShortDesc;
                    Log.Info("got new short description data for {0}: {1}", artikel.Name, icecatResponse.Result.ShortDesc);
                }
                else if (!artikel.KurzBeschreibung.Contains(icecatResponse.Result.ShortDesc))
                {
                    artikel.KurzBeschreibung = artikel.KurzBeschreibung + "<br><br>" + icecatResponse.Result.ShortDesc;
                    Log.Info("updated short description data for {0}: {1}", artikel.Name, icecatResponse.Result.ShortDesc);
                }
            }

            // Every feature is appended as a new attribute without a duplicate check here;
            // SendToWawi then matches them by title against the stored rows.
            if (icecatActiveAttribute)
            {
                foreach (Feature f in icecatResponse.Result.ProductFeature)
                {
                    ArtikelAttribut attribut = new ArtikelAttribut
                    {
                        Titel = f.Key,
                        Wert = f.Value
                    };
                    artikel.ArtikelAttribute.Add(attribut);
                    Log.Info("got new attribute data for {0}: {1}", artikel.Name, string.Format("{0}: {1}", attribut.Titel, attribut.Wert));
                }
            }

            TArtikelAttribute attr = new TArtikelAttribute();
            try
            {
                attr = wawi.Select<TArtikelAttribute>()
                   .Where(TArtikelAttribute.Columns.Artikel, artikel.WawiId)
                   .Where(TArtikelAttribute.Columns.Name, attributLastUse)
                   .ExecuteFirst();
            }
            catch (Exception e)
            {
                Log.Warning(e.Message);
            }
            if (attr == null)
            {
                attr = new TArtikelAttribute();
                attr.Artikel = Convert.ToInt32(artikel.WawiId);
                attr.Name = attributLastUse;
            }
            // The stamp uses "dd.MM.yyyy", the exact format hasProduktDatenblatt parses, and is
            // saved into either the found row or a new one for the article.
            attr.Value = DateTime.Now.ToString("dd.MM.yyyy");
            wawi.Save(attr);

            return artikel;
        }

        /// <summary>
        /// Returns the response body, or null for 401 and 404; other WebExceptions are logged and
        /// rethrown to the caller. Credentials are attached only when both user name and password
        /// are non-empty.
        /// </summary>
        private string HttpGet(string uri, string username, string password)
        {
            using (WebClient client = new WebClient { Proxy = ProxyUtils.DefaultProxy })
            {
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    client.Credentials = new NetworkCredential(username, password);

                try
                {
                    return new StreamReader(client.OpenRead(uri)).ReadToEnd();
                }
                catch (WebException ex)
                {
                    // The using disposes only the error response; the switch returns for the two
                    // listed statuses and otherwise falls through to the log and rethrow.
                    using (var resp = ex.Response as HttpWebResponse)
                    if (resp != null)
                        switch (resp.StatusCode)
                        {
                            case HttpStatusCode.Unauthorized:
                            case HttpStatusCode.NotFound:
                                return null;
                        }
                    Log.Warning(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the query from the parameters as key=value pairs joined by ";" in dictionary
        /// order and appends output=productxml; for example ean_upc and lang give
        /// "ean_upc=&lt;EAN&gt;;lang=de;output=productxml".
        /// </summary>
        private IcecatResponse Request(Dictionary<string, object> parameters)
        {
            StringBuilder sb = new StringBuilder();
            bool pairWritten = false;

            foreach (string key in parameters.Keys)
            {
                if (pairWritten)
                {
                    sb.Append(string.Format(";{0}={1}", key, parameters[key]));
                }
                else
                {
                    sb.Append(string.Format("{0}={1}", key, parameters[key]));
                    pairWritten = true;
                }
            }
            sb.Append(";output=productxml");

            string uri = "https://data.Icecat.biz/xml_s3/xml_server3.cgi?" + sb;

            // The full account is used only when both parts are set; otherwise the two constants
            // are sent.
            bool data_ok = fullUsername.HasContent() && fullPassword.HasContent();
            string username = data_ok ? fullUsername : NormalUsername;
            string password = data_ok ? fullPassword : NormalPassword;

            // HttpGet's result, which is null on 401 or 404, goes straight into the IcecatResponse
            // constructor.
            return new IcecatResponse(HttpGet(uri, username, password));
        }
    }
}
