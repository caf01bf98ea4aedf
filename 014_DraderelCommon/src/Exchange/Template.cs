/*
 * Renders an article description by filling an HTML template with the article's data. GetBody cuts
 * the part between the body tags out of Code and caches it in Body. GetDescription works on a copy
 * of that text and runs a fixed series of literal string replacements over it: "$#Text.X#$" value
 * placeholders; "$#Sichtbarkeit.X#$" markers, which become the CSS values display:block or
 * display:none; numbered and named slots for images, links, attributes, custom fields, features,
 * cross-sells and property names; and last the template's own TemplateVars. A final pass hides any
 * visibility marker still left and strips the remaining "$#...#$" and "$?#...#$" tokens.
 * GetDescription can also change the article's description fields and start upload tasks for
 * images.
 */
using System;
using System.Collections.Generic;

using Draderel.Utils;
using System.Text.RegularExpressions;
using Draderel.Common.Logging;
using Draderel.Common.Utils;


using Draderel.Common.Upload;

namespace Draderel.Common.Exchange
{
    /// <summary>
    /// Holds one description template: its HTML in Code, the two flags that decide whether it is
    /// applied, and extra variables. GetDescription is the entry point that turns an article into
    /// finished HTML, and it calls GetBody for the template text.
    /// </summary>
    public class Template
    {
        /// <summary>
        /// These values are CSS declarations, so a marker placed in a style attribute shows or
        /// hides an element. For example, style="$#Sichtbarkeit.EAN#$" becomes style="display:none"
        /// when the article has no EAN.
        /// </summary>
        private const string visibilityTrue = "display:block";
        private const string visibilityFalse = "display:none";

        /// <summary>
        /// Allowed and Active must both be true for GetDescription to apply the template; otherwise
        /// it returns the article's plain Beschreibung.
        /// </summary>
        public bool Allowed { get; set; }
        
        public bool Active { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Full template HTML. GetDescription falls back to the plain description when it is null,
        /// and GetBody reads it only while Body is still empty.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Cached body section of Code. Once it has content, GetBody returns it unchanged, so
        /// assigning a new Code has no effect on rendering until Body is cleared.
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// Extra placeholders, applied after all article data. Each Variable is searched for
        /// literally, so it must be written with the same delimiters the template uses.
        /// </summary>
        public List<TemplateVar> TemplateVars { get; set; }

        public Template()
        {
            // Starting with an empty list lets GetDescription loop over TemplateVars without a
            // null check.
            TemplateVars = new List<TemplateVar>();
        }

        /// <summary>
        /// Returns the HTML between "&lt;body ...&gt;" and "&lt;/body&gt;" in Code, or all of Code
        /// when no body tag can be cut out. The result is stored in Body so that later calls skip
        /// the parsing.
        /// </summary>
        public string GetBody()
        {
            // A cached Body with content short-circuits the parsing entirely.
            if (Body.HasContent())
            {
                return Body;
            }

            // Starts from the whole template. If no body section can be extracted, this unchanged
            // value is what gets cached and returned.
            string bodyTags = Code;

            try
            {
                // This check lowercases the text and drops spaces, so it is looser than the
                // case-sensitive regex below. "<BODY>" or "< body>" pass this test but do not
                // match the pattern; Split then returns a single element, index 2 throws, the
                // inner catch swallows it, and the whole Code is kept. A null Code throws here
                // instead; the outer catch logs it and Body ends up null.
                if (bodyTags.ToLower().Replace(" ", string.Empty).Contains("<body"))
                {
                    try
                    {
                        // Regex.Split puts captured groups into its result. For "<html><body
                        // class="x"><p>Hi</p></body></html>" the parts are "<html>", then "
                        // class="x"", then "<p>Hi</p></body></html>". Index 2 is therefore
                        // everything after the first opening body tag.
                        bodyTags = Regex.Split(bodyTags, "<body(.*?[^>]?)>")[2];
                        if (bodyTags.ToLower().Replace(" ", string.Empty).Contains("</body"))
                        {
                            // Continuing the example, splitting "<p>Hi</p></body></html>" at the
                            // closing tag gives "<p>Hi</p>" at index 0, the text before it.
                            // Without a closing tag, the text runs to the end of Code.
                            bodyTags = Regex.Split(bodyTags, "</body(.*?[^>]?)>")[0];
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception e)
            {
                // Only failures outside the inner try reach this point, such as a null Code. They
                // are logged as warnings and do not stop the method.
                Log.Warning(e);
            }

            // The result is cached for later calls. An empty result, such as an empty body
            // section, is parsed again next time, because the check at the top needs content.
            Body = bodyTags;
            return bodyTags;
        }

        /// <summary>
        /// Builds the article's description from this template. Order matters: each group fills its
        /// value placeholders and then its own visibility markers, and the catch-all cleanup at the
        /// end must run last because it deletes every token still present. Named placeholders run
        /// after the numbered ones, so a numbered placeholder is already gone when the named pass
        /// looks for tokens.
        /// </summary>
        public string GetDescription(Artikel artikel)
        {
            // An article without a description gets a fixed HTML text written back into
            // artikel.Beschreibung. This happens even when the template is then not applied.
            if (!artikel.Beschreibung.HasContent())
            {
                artikel.Beschreibung = "Sehr geehrter Interessent,<br><br>dieser Artikel wurde automatisch mit unicorn 2 angelegt.<br><br>Leider war zum Zeitpunkt des Erstellens noch keine Beschreibung hinterlegt, wir holen dies aber schnellstmöglich nach.<br>Bis dahin können Sie uns auch gerne persönlich kontaktieren.<br>Unsere Kontaktinformationen finden Sie im Impressum.<br><br>Vielen Dank für Ihr Verständnis.";
            }

            // A disallowed or inactive template, or one without Code, returns the plain
            // description. Apart from the default text above, the article is left unchanged.
            if (!Allowed || !Active)
            {
                return artikel.Beschreibung;
            }

            if (Code == null)
            {
                return artikel.Beschreibung;
            }

            // BeschreibungOriginal is captured only while it is empty, taking a separate copy of
            // the current description. The description placeholder below reads
            // BeschreibungOriginal, not Beschreibung, so later changes to Beschreibung do not
            // reach the rendered output once BeschreibungOriginal has content.
            if (!artikel.BeschreibungOriginal.HasContent())
            {
                artikel.BeschreibungOriginal = string.Copy(artikel.Beschreibung);
            }

            // GetBody returns the cached Body string. Strings are immutable, so the replacements
            // below build new strings and leave Body as it is.
            string descWithTemplate = GetBody();

            //Artikelvariablen
            descWithTemplate = descWithTemplate.Replace("$#Text.Beschreibung#$", artikel.BeschreibungOriginal);
            // Artikelname and Auktionsname both take artikel.Name. String.Replace treats a null
            // replacement as empty, so a null field simply removes its placeholder.
            descWithTemplate = descWithTemplate.Replace("$#Text.Artikelname#$", artikel.Name);
            descWithTemplate = descWithTemplate.Replace("$#Text.Auktionsname#$", artikel.Name);
            // ArtNr, HAN, EAN and ISBN are inserted as plain strings with no formatting.
            descWithTemplate = descWithTemplate.Replace("$#Text.ArtNr#$", artikel.ArtikelNummer);
            // The manufacturer placeholders become empty when Hersteller is null, instead of
            // throwing.
            descWithTemplate = descWithTemplate.Replace("$#Text.Hersteller#$", artikel.Hersteller != null ? artikel.Hersteller.Name : string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.HerstellerURL#$", artikel.Hersteller != null ? artikel.Hersteller.Homepage : string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.HerstellerBeschreibung#$", artikel.Hersteller != null ? artikel.Hersteller.Beschreibung : string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.HAN#$", artikel.Mpn);
            descWithTemplate = descWithTemplate.Replace("$#Text.EAN#$", artikel.Ean);
            descWithTemplate = descWithTemplate.Replace("$#Text.ISBN#$", artikel.Isbn);
            // Prices use the custom format "0.00" under the current culture. 12.5 becomes "12.50",
            // or "12,50" in a culture with a decimal comma, and 19.999 rounds to "20.00". Preis
            // and Artikelpreis are written even when the price is zero, as "0.00".
            descWithTemplate = descWithTemplate.Replace("$#Text.Preis#$", String.Format("{0:0.00}", artikel.Preis));
            descWithTemplate = descWithTemplate.Replace("$#Text.Artikelpreis#$", String.Format("{0:0.00}", artikel.Preis));
            // Sonderpreis is left empty unless PreisReduziert is above zero, so a reduced price of
            // 0 prints nothing rather than "0.00".
            descWithTemplate = descWithTemplate.Replace("$#Text.Sonderpreis#$", artikel.PreisReduziert > 0 ? String.Format("{0:0.00}", artikel.PreisReduziert) : string.Empty);
            // The VAT rate uses two decimals, so 19 becomes "19.00". A null MwSt prints nothing.
            descWithTemplate = descWithTemplate.Replace("$#Text.MwStSatz#$", artikel.MwSt != null ? String.Format("{0:0.00}", artikel.MwSt.Satz): string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.GrundpreisEinheit#$", artikel.Grundpreis != null ? artikel.Grundpreis.Unit.ToString() : string.Empty);
            // The base-price volume uses three decimals, so 0.75 becomes "0.750". Both base-price
            // placeholders are empty when Grundpreis is null.
            descWithTemplate = descWithTemplate.Replace("$#Text.GrundpreisMenge#$", artikel.Grundpreis != null ? String.Format("{0:0.000}", artikel.Grundpreis.Volume) : string.Empty);
            // Minimum order quantity uses two decimals, so 5 becomes "5.00". A value of zero or
            // less prints nothing.
            descWithTemplate = descWithTemplate.Replace("$#Text.MinBestellmenge#$", artikel.MindestBestellMenge > 0 ? String.Format("{0:0.00}", artikel.MindestBestellMenge) : string.Empty);
            // The note text comes from WawiAnmerkung, while its visibility marker further down
            // tests artikel.Anmerkung.
            descWithTemplate = descWithTemplate.Replace("$#Text.Anmerkung#$", artikel.WawiAnmerkung);
            // Weight uses three decimals, so 1.5 becomes "1.500". It is empty when not above zero.
            descWithTemplate = descWithTemplate.Replace("$#Text.Gewicht#$", artikel.ArtikelGewicht > 0 ? String.Format("{0:0.000}", artikel.ArtikelGewicht) : string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.Kurzbeschreibung#$", artikel.KurzBeschreibung);
            // Lieferzeit uses the standard "D" format specifier rather than the custom decimal
            // patterns used for the amounts.
            descWithTemplate = descWithTemplate.Replace("$#Text.Lieferzeit#$", artikel.Lieferzeit.ToString("D"));
            // UVP is empty unless PreisUvp is above zero.
            descWithTemplate = descWithTemplate.Replace("$#Text.UVP#$", artikel.PreisUvp > 0 ? String.Format("{0:0.00}", artikel.PreisUvp) : string.Empty);
            descWithTemplate = descWithTemplate.Replace("$#Text.Suchbegriffe#$", artikel.Suchbegriffe);

            // The visibility markers for single fields start here. Each becomes display:block when
            // its value has content and display:none otherwise. The description marker tests
            // BeschreibungOriginal, the same value its text placeholder uses.
            if (artikel.BeschreibungOriginal.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Beschreibung#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Beschreibung#$", visibilityFalse);
            }

            // The Artikelname and Auktionsname markers both follow artikel.Name, matching their
            // shared text value.
            if (artikel.Name.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Artikelname#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Artikelname#$", visibilityFalse);
            }

            if (artikel.Name.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Auktionsname#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Auktionsname#$", visibilityFalse);
            }

            // The article-number marker tests ArtikelNummer, the same string its text placeholder
            // inserts.
            if (artikel.ArtikelNummer.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.ArtNr#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.ArtNr#$", visibilityFalse);
            }

            // The manufacturer markers check Hersteller for null first, so a missing manufacturer
            // hides all three instead of throwing.
            if (artikel.Hersteller != null && artikel.Hersteller.Name.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Hersteller#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Hersteller#$", visibilityFalse);
            }

            if (artikel.Hersteller != null && artikel.Hersteller.Homepage.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HerstellerURL#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HerstellerURL#$", visibilityFalse);
            }

            if (artikel.Hersteller != null && artikel.Hersteller.Beschreibung.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HerstellerBeschreibung#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HerstellerBeschreibung#$", visibilityFalse);
            }

            // The HAN, EAN and ISBN markers each test their own identifier string.
            if (artikel.Mpn.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HAN#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.HAN#$", visibilityFalse);
            }

            if (artikel.Ean.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EAN#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EAN#$", visibilityFalse);
            }

            if (artikel.Isbn.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.ISBN#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.ISBN#$", visibilityFalse);
            }

            // Both price markers use the HasContent extension on Preis, not a comparison with zero
            // as Sonderpreis, Gewicht and UVP do below.
            if (artikel.Preis.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Preis#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Preis#$", visibilityFalse);
            }

            if (artikel.Preis.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Artikelpreis#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Artikelpreis#$", visibilityFalse);
            }

            // Sonderpreis shows only when PreisReduziert is above zero, matching the empty text
            // written for it above.
            if (artikel.PreisReduziert > 0)
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Sonderpreis#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Sonderpreis#$", visibilityFalse);
            }

            // MwStSatz and GrundpreisEinheit are null-guarded like the manufacturer markers, so a
            // missing MwSt or Grundpreis hides them. There is no separate marker for the
            // base-price volume.
            if (artikel.MwSt != null && artikel.MwSt.Satz.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.MwStSatz#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.MwStSatz#$", visibilityFalse);
            }

            if (artikel.Grundpreis != null && artikel.Grundpreis.Unit.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.GrundpreisEinheit#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.GrundpreisEinheit#$", visibilityFalse);
            }

            // The minimum-quantity marker uses HasContent on the value, while its text uses the
            // above-zero test.
            if (artikel.MindestBestellMenge.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.MinBestellmenge#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.MinBestellmenge#$", visibilityFalse);
            }

            if (artikel.Anmerkung.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Anmerkung#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Anmerkung#$", visibilityFalse);
            }

            // The Gewicht and UVP markers use the same above-zero rule as their text values.
            if (artikel.ArtikelGewicht > 0)
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Gewicht#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Gewicht#$", visibilityFalse);
            }

            if (artikel.KurzBeschreibung.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Kurzbeschreibung#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Kurzbeschreibung#$", visibilityFalse);
            }

            // The delivery-time marker uses HasContent on Lieferzeit.
            if (artikel.Lieferzeit.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Lieferzeit#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Lieferzeit#$", visibilityFalse);
            }

            if (artikel.PreisUvp > 0)
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.UVP#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.UVP#$", visibilityFalse);
            }

            if (artikel.Suchbegriffe.HasContent())
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Suchbegriffe#$", visibilityTrue);
            }
            else
            {
                descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Suchbegriffe#$", visibilityFalse);
            }

            // The upload is started before the numbered image slots below read Url. The condition
            // needs non-empty Image bytes and no Url. Each such image gets its own task, created
            // with the name "TemplateBild" and started through OnCreate.
            foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
            {
                // Upload Bilder die kein Bild aber Image haben
                if (artikelBild.Image != null && artikelBild.Image.Length > 0 && !artikelBild.Url.HasContent())
                {
                    new ArtikelBildUploadTask(artikelBild, "TemplateBild").OnCreate();
                }
            }

            // Fills numbered image slots 1 to 99. The "#$" terminator keeps slot numbers apart, so
            // replacing "$#Bild.URL1#$" does not touch "$#Bild.URL10#$". Slots above 99 are not
            // filled here; their tokens fall to the final cleanup.
            for (int i = 1; i < 100; i++)
            {
                string url = "$#Bild.URL" + i + "#$";
                string com = "$#Bild.Kommentar" + i + "#$";

                // A slot is filled only when its URL placeholder appears in the template. A
                // comment placeholder without its URL placeholder is not filled here; the final
                // cleanup removes it.
                if (descWithTemplate.Contains(url))
                {
                    string setURL = string.Empty;
                    string setKommentar = string.Empty;

                    // Slot i maps to list index i - 1, and the Count check prevents an
                    // out-of-range index. With two images, slot 3 gets an empty URL and comment,
                    // and its markers are set to display:none.
                    if (artikel.ArtikelBilder.Count >= i && artikel.ArtikelBilder[i - 1] != null)
                    {
                        setURL = artikel.ArtikelBilder[i - 1].Url;
                        setKommentar = artikel.ArtikelBilder[i - 1].Beschreibung;
                    }

                    // Replace changes every occurrence, so a slot number used twice in the
                    // template shows the same image twice.
                    descWithTemplate = descWithTemplate.Replace(url, setURL);
                    descWithTemplate = descWithTemplate.Replace(com, setKommentar);

                    // The markers for the whole slot, its URL and its comment all depend on the
                    // URL alone. An image with a URL but no Beschreibung still shows its comment
                    // element.
                    if (setURL.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.URL" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.Kommentar" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.URL" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.Kommentar" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    // If the template has no URL placeholder for this slot, all three markers of
                    // the slot are hidden.
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.URL" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.Kommentar" + i + "#$", visibilityFalse);
                }
                if (!descWithTemplate.Contains(com))
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.URL" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Bild.Kommentar" + i + "#$", visibilityFalse);
                }
            }

            // Link slots 1 to 99 work like image slots, taking Url and Name from
            // artikel.ArtikelLinks[i - 1]. A link's visibility again depends only on its URL.
            for (int i = 1; i < 100; i++)
            {
                string url = "$#Link.URL" + i + "#$";
                string com = "$#Link.Name" + i + "#$";

                if (descWithTemplate.Contains(url))
                {
                    string setURL = string.Empty;
                    string setKommentar = string.Empty;

                    if (artikel.ArtikelLinks.Count >= i && artikel.ArtikelLinks[i - 1] != null)
                    {
                        setURL = artikel.ArtikelLinks[i - 1].Url;
                        setKommentar = artikel.ArtikelLinks[i - 1].Name;
                    }

                    descWithTemplate = descWithTemplate.Replace(url, setURL);
                    descWithTemplate = descWithTemplate.Replace(com, setKommentar);

                    if (setURL.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.URL" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.Name" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.URL" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.Name" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.URL" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.Name" + i + "#$", visibilityFalse);
                }
                if (!descWithTemplate.Contains(com))
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.URL" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Link.Name" + i + "#$", visibilityFalse);
                }
            }

            // Attribute slots 1 to 99 are keyed on the title placeholder. The value placeholder is
            // filled only when the title placeholder with the same number is present.
            for (int i = 1; i < 100; i++)
            {
                string middle = "$#Attribut.Titel" + i + "#$";
                string end = "$#Attribut.Wert" + i + "#$";

                if (descWithTemplate.Contains(middle))
                {
                    string strM = string.Empty;
                    string strE = string.Empty;

                    if (artikel.ArtikelAttribute.Count >= i && artikel.ArtikelAttribute[i - 1] != null)
                    {
                        strM = artikel.ArtikelAttribute[i - 1].Titel;
                        strE = artikel.ArtikelAttribute[i - 1].Wert;
                    }

                    descWithTemplate = descWithTemplate.Replace(middle, strM);
                    descWithTemplate = descWithTemplate.Replace(end, strE);

                    // The slot as a whole shows when either the title or the value has content,
                    // while the title and value markers each follow their own text. An attribute
                    // titled "Farbe" with an empty Wert shows the slot and its title but hides the
                    // value.
                    if (strM.HasContent() || strE.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut" + i + "#$", visibilityFalse);
                    }

                    if (strM.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Titel" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Titel" + i + "#$", visibilityFalse);
                    }

                    if (strE.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Wert" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Wert" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Titel" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Wert" + i + "#$", visibilityFalse);

                }
                if (!descWithTemplate.Contains(end))
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Titel" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.Wert" + i + "#$", visibilityFalse);
                }

            }

            // Named placeholders use the attribute's title, both as written and with its spaces
            // removed. A title of "Farbe Innen" fills both "$#Attribut.Farbe Innen#$" and
            // "$#Attribut.FarbeInnen#$". A null Titel throws at the space-removing Replace.
            foreach (ArtikelAttribut artikelAttr in artikel.ArtikelAttribute)
            {
                string nameWithSpace = "$#Attribut." + artikelAttr.Titel + "#$";
                string nameWithoutSpace = "$#Attribut." + artikelAttr.Titel.Replace(" ", string.Empty) + "#$";

                // When two attributes share a title, the first one in the list wins, because its
                // Replace removes every occurrence before the second is checked.
                if (descWithTemplate.Contains(nameWithSpace))
                {
                    descWithTemplate = descWithTemplate.Replace(nameWithSpace, artikelAttr.Wert);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut." + artikelAttr.Titel + "#$", visibilityTrue);
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut." + artikelAttr.Titel + "#$", visibilityFalse);
                }

                if (descWithTemplate.Contains(nameWithoutSpace))
                {
                    descWithTemplate = descWithTemplate.Replace(nameWithoutSpace, artikelAttr.Wert);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut." + artikelAttr.Titel.Replace(" ", string.Empty) + "#$", visibilityTrue);
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut." + artikelAttr.Titel.Replace(" ", string.Empty) + "#$", visibilityFalse);
                }

                // Attributes with a positive Tab also fill tab placeholders. For Tab 2,
                // "$#Attribut.tab2 name#$" and "$#Attribut.tab2name#$" get the title, and the two
                // "inhalt" forms get the value. As with titles, the first attribute with a given
                // Tab number claims these placeholders.
                if (artikelAttr.Tab > 0)
                {
                    string tabName = "$#Attribut.tab" + artikelAttr.Tab + " name#$";
                    string tabNameWithoutSpace = "$#Attribut.tab" + artikelAttr.Tab + "name#$";

                    if (descWithTemplate.Contains(tabName))
                    {
                        descWithTemplate = descWithTemplate.Replace(tabName, artikelAttr.Titel);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + " name#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + " name#$", visibilityFalse);
                    }

                    if (descWithTemplate.Contains(tabNameWithoutSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(tabNameWithoutSpace, artikelAttr.Titel);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + "name#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + "name#$", visibilityFalse);
                    }

                    string tabInhalt = "$#Attribut.tab" + artikelAttr.Tab + " inhalt#$";
                    string tabInhaltWithoutSpace = "$#Attribut.tab" + artikelAttr.Tab + "inhalt#$";

                    if (descWithTemplate.Contains(tabInhalt))
                    {
                        descWithTemplate = descWithTemplate.Replace(tabInhalt, artikelAttr.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + " inhalt#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + " inhalt#$", visibilityFalse);
                    }

                    if (descWithTemplate.Contains(tabInhaltWithoutSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(tabInhaltWithoutSpace, artikelAttr.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + "inhalt#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Attribut.tab" + artikelAttr.Tab + "inhalt#$", visibilityFalse);
                    }
                }
            }

            // Custom fields are optional: a null EigeneFelder skips both the plain pass and the
            // "$?#?" pass, leaving their tokens to the final cleanup. The lists used by the other
            // groups are not checked for null.
            if (artikel.EigeneFelder != null)
            {
                // Numbered custom-field slots follow the attribute slot rules, reading
                // EigeneFelder[i - 1].
                for (int i = 1; i < 100; i++)
                {
                    string middle = "$#EigenesFeld.Titel" + i + "#$";
                    string end = "$#EigenesFeld.Wert" + i + "#$";

                    if (descWithTemplate.Contains(middle))
                    {
                        string strM = string.Empty;
                        string strE = string.Empty;

                        if (artikel.EigeneFelder.Count >= i && artikel.EigeneFelder[i - 1] != null)
                        {
                            strM = artikel.EigeneFelder[i - 1].Titel;
                            strE = artikel.EigeneFelder[i - 1].Wert;
                        }

                        descWithTemplate = descWithTemplate.Replace(middle, strM);
                        descWithTemplate = descWithTemplate.Replace(end, strE);

                        if (strM.HasContent() || strE.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        }

                        if (strM.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        }

                        if (strE.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                        }
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                    }
                    if (!descWithTemplate.Contains(end))
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                    }
                }

                // Named and tab placeholders for custom fields follow the attribute rules,
                // including the two spelling forms and the first-wins behaviour for repeated
                // titles or tab numbers.
                foreach (ArtikelAttribut ef in artikel.EigeneFelder)
                {
                    string nameWithSpace = "$#EigenesFeld." + ef.Titel + "#$";
                    string nameWithoutSpace = "$#EigenesFeld." + ef.Titel.Replace(" ", string.Empty) + "#$";

                    if (descWithTemplate.Contains(nameWithSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(nameWithSpace, ef.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel + "#$", visibilityFalse);
                    }

                    if (descWithTemplate.Contains(nameWithoutSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(nameWithoutSpace, ef.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel.Replace(" ", string.Empty) + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel.Replace(" ", string.Empty) + "#$", visibilityFalse);
                    }

                    if (ef.Tab > 0)
                    {
                        string tabName = "$#EigenesFeld.tab" + ef.Tab + " name#$";
                        string tabNameWithoutSpace = "$#EigenesFeld.tab" + ef.Tab + "name#$";

                        if (descWithTemplate.Contains(tabName))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabName, ef.Titel);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " name#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " name#$", visibilityFalse);
                        }

                        if (descWithTemplate.Contains(tabNameWithoutSpace))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabNameWithoutSpace, ef.Titel);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "name#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "name#$", visibilityFalse);
                        }

                        string tabInhalt = "$#EigenesFeld.tab" + ef.Tab + " inhalt#$";
                        string tabInhaltWithoutSpace = "$#EigenesFeld.tab" + ef.Tab + "inhalt#$";

                        if (descWithTemplate.Contains(tabInhalt))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabInhalt, ef.Wert);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " inhalt#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " inhalt#$", visibilityFalse);
                        }

                        if (descWithTemplate.Contains(tabInhaltWithoutSpace))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabInhaltWithoutSpace, ef.Wert);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "inhalt#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "inhalt#$", visibilityFalse);
                        }
                    }
                }

                // A second set of custom-field passes matches tokens written with question marks,
                // such as "$?#?EigenesFeld?.Titel1#$". Contains and Replace are literal here, so
                // the question marks are ordinary characters, not regex syntax. The visibility
                // markers this pass writes have the same names as in the plain pass.
                for (int i = 1; i < 100; i++)
                {
                    string middle = "$?#?EigenesFeld?.Titel" + i + "#$";
                    string end = "$?#?EigenesFeld?.Wert" + i + "#$";

                    if (descWithTemplate.Contains(middle))
                    {
                        string strM = string.Empty;
                        string strE = string.Empty;

                        if (artikel.EigeneFelder.Count >= i && artikel.EigeneFelder[i - 1] != null)
                        {
                            strM = artikel.EigeneFelder[i - 1].Titel;
                            strE = artikel.EigeneFelder[i - 1].Wert;
                        }

                        descWithTemplate = descWithTemplate.Replace(middle, strM);
                        descWithTemplate = descWithTemplate.Replace(end, strE);

                        if (strM.HasContent() || strE.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        }

                        if (strM.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        }

                        if (strE.HasContent())
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                        }
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                    }
                    if (!descWithTemplate.Contains(end))
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Titel" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.Wert" + i + "#$", visibilityFalse);
                    }
                }

                // Named and tab custom-field tokens in the question-mark form, for example
                // "$?#?EigenesFeld?.tab3 name#$" for a field with Tab 3.
                foreach (ArtikelAttribut ef in artikel.EigeneFelder)
                {
                    string nameWithSpace = "$?#?EigenesFeld?." + ef.Titel + "#$";
                    string nameWithoutSpace = "$?#?EigenesFeld?." + ef.Titel.Replace(" ", string.Empty) + "#$";

                    if (descWithTemplate.Contains(nameWithSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(nameWithSpace, ef.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel + "#$", visibilityFalse);
                    }

                    if (descWithTemplate.Contains(nameWithoutSpace))
                    {
                        descWithTemplate = descWithTemplate.Replace(nameWithoutSpace, ef.Wert);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel.Replace(" ", string.Empty) + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld." + ef.Titel.Replace(" ", string.Empty) + "#$", visibilityFalse);
                    }

                    if (ef.Tab > 0)
                    {
                        string tabName = "$?#?EigenesFeld?.tab" + ef.Tab + " name#$";
                        string tabNameWithoutSpace = "$?#?EigenesFeld?.tab" + ef.Tab + "name#$";

                        if (descWithTemplate.Contains(tabName))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabName, ef.Titel);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " name#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " name#$", visibilityFalse);
                        }

                        if (descWithTemplate.Contains(tabNameWithoutSpace))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabNameWithoutSpace, ef.Titel);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "name#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "name#$", visibilityFalse);
                        }

                        string tabInhalt = "$?#?EigenesFeld?.tab" + ef.Tab + " inhalt#$";
                        string tabInhaltWithoutSpace = "$?#?EigenesFeld?.tab" + ef.Tab + "inhalt#$";

                        if (descWithTemplate.Contains(tabInhalt))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabInhalt, ef.Wert);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " inhalt#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + " inhalt#$", visibilityFalse);
                        }

                        if (descWithTemplate.Contains(tabInhaltWithoutSpace))
                        {
                            descWithTemplate = descWithTemplate.Replace(tabInhaltWithoutSpace, ef.Wert);
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "inhalt#$", visibilityTrue);
                        }
                        else
                        {
                            descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.EigenesFeld.tab" + ef.Tab + "inhalt#$", visibilityFalse);
                        }
                    }
                }
            }

            // Feature slots read ArtikelMerkmale the same way attribute slots read
            // ArtikelAttribute, with the slot shown when either title or value has content.
            for (int i = 1; i < 100; i++)
            {
                string middle = "$#Merkmal.Titel" + i + "#$";
                string end = "$#Merkmal.Wert" + i + "#$";

                if (descWithTemplate.Contains(middle))
                {
                    string strM = string.Empty;
                    string strE = string.Empty;

                    if (artikel.ArtikelMerkmale.Count >= i && artikel.ArtikelMerkmale[i - 1] != null)
                    {
                        strM = artikel.ArtikelMerkmale[i - 1].Titel;
                        strE = artikel.ArtikelMerkmale[i - 1].Wert;
                    }

                    descWithTemplate = descWithTemplate.Replace(middle, strM);
                    descWithTemplate = descWithTemplate.Replace(end, strE);

                    if (strM.HasContent() || strE.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal" + i + "#$", visibilityFalse);
                    }

                    if (strM.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Titel" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Titel" + i + "#$", visibilityFalse);
                    }

                    if (strE.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Wert" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Wert" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Titel" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Wert" + i + "#$", visibilityFalse);
                }
                if (!descWithTemplate.Contains(end))
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Titel" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal.Wert" + i + "#$", visibilityFalse);
                }
            }

            // Named features use the attribute naming rules with both spelling forms but have no
            // tab placeholders. ArtikelMerkmale is enumerated without a null check, so it must be
            // a list.
            foreach (ArtikelAttribut am in artikel.ArtikelMerkmale)
            {
                string nameWithSpace = "$#Merkmal." + am.Titel + "#$";
                string nameWithoutSpace = "$#Merkmal." + am.Titel.Replace(" ", string.Empty) + "#$";

                if (descWithTemplate.Contains(nameWithSpace))
                {
                    descWithTemplate = descWithTemplate.Replace(nameWithSpace, am.Wert);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal." + am.Titel + "#$", visibilityTrue);
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal." + am.Titel + "#$", visibilityFalse);
                }

                if (descWithTemplate.Contains(nameWithoutSpace))
                {
                    descWithTemplate = descWithTemplate.Replace(nameWithoutSpace, am.Wert);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal." + am.Titel.Replace(" ", string.Empty) + "#$", visibilityTrue);
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Merkmal." + am.Titel.Replace(" ", string.Empty) + "#$", visibilityFalse);
                }
            }

            // Cross-selling slots carry only an article number, from ArtikelQuerverkaufe[i - 1].
            // Their two markers follow whether that number has content.
            for (int i = 1; i < 100; i++)
            {
                string artNr = "$#Cross.ArtNr" + i + "#$";

                if (descWithTemplate.Contains(artNr))
                {
                    string strM = string.Empty;

                    if (artikel.ArtikelQuerverkaufe.Count >= i && artikel.ArtikelQuerverkaufe[i - 1] != null)
                    {
                        strM = artikel.ArtikelQuerverkaufe[i - 1].ArtikelNummer;
                    }

                    descWithTemplate = descWithTemplate.Replace(artNr, strM);

                    if (strM.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross.ArtNr" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross.ArtNr" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Cross.ArtNr" + i + "#$", visibilityFalse);

                }
            }

            // Property-name slots take Name from EigenschaftenNamen[i - 1] and follow the same
            // single-value pattern as cross-selling slots.
            for (int i = 1; i < 100; i++)
            {
                string nameVar = "$#Eigenschaft.Name" + i + "#$";

                if (descWithTemplate.Contains(nameVar))
                {
                    string strM = string.Empty;

                    if (artikel.EigenschaftenNamen.Count >= i && artikel.EigenschaftenNamen[i - 1] != null)
                    {
                        strM = artikel.EigenschaftenNamen[i - 1].Name;
                    }

                    descWithTemplate = descWithTemplate.Replace(nameVar, strM);

                    if (strM.HasContent())
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft" + i + "#$", visibilityTrue);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft.Name" + i + "#$", visibilityTrue);
                    }
                    else
                    {
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft" + i + "#$", visibilityFalse);
                        descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft.Name" + i + "#$", visibilityFalse);
                    }
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft" + i + "#$", visibilityFalse);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit.Eigenschaft.Name" + i + "#$", visibilityFalse);
                }
            }

            // Template variables run after all article data, so they cannot replace an article
            // placeholder that is already filled. The marker name is the variable with "$#"
            // removed: a Variable of "$#Versand#$" yields "$#Sichtbarkeit.Versand#$". That marker
            // shows when the variable appears in the template and is hidden otherwise.
            foreach (TemplateVar tv in TemplateVars)
            {
                if (descWithTemplate.Contains(tv.Variable))
                {
                    descWithTemplate = descWithTemplate.Replace(tv.Variable, tv.Wert);
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit." + tv.Variable.Replace("$#", string.Empty), visibilityTrue);
                }
                else
                {
                    descWithTemplate = descWithTemplate.Replace("$#Sichtbarkeit." + tv.Variable.Replace("$#", string.Empty), visibilityFalse);
                }
            }

            {
                // Any visibility marker still in the text has no data behind it and is set to
                // display:none. The lazy group stops at the nearest "#$", so each match is one
                // marker. The matches are collected before the loop starts, so a repeated marker
                // is handled by its first Replace, and its later matches find nothing. Each
                // Replace is wrapped in ExceptionUtils.DoCatched at Warning level, and the outer
                // catch ignores anything else.
                try
                {
                    Regex regex = new Regex(@"\$\#Sichtbarkeit(.+?)\#\$");
                    foreach (Match match in regex.Matches(descWithTemplate))
                    {
                        ExceptionUtils.DoCatched(
                        () =>
                        {
                            descWithTemplate = descWithTemplate.Replace(match.Groups[0].Value, visibilityFalse);
                        }, false, Log.LogLevel.Warning);
                    }
                }
                catch
                {
                }

                // The same cleanup for visibility markers written with a question mark, in the
                // form "$?#Sichtbarkeit...#$".
                try
                {
                    Regex regex = new Regex(@"\$\?\#Sichtbarkeit(.+?)\#\$");
                    foreach (Match match in regex.Matches(descWithTemplate))
                    {
                        ExceptionUtils.DoCatched(
                        () =>
                        {
                            descWithTemplate = descWithTemplate.Replace(match.Groups[0].Value, visibilityFalse);
                        }, false, Log.LogLevel.Warning);
                    }
                }
                catch
                {
                }

                // Only CRLF pairs are removed; a lone "\n" stays. This matters for the next step,
                // because "." in the removal regex does not match "\n", so a token broken by a
                // lone newline is not removed.
                descWithTemplate = descWithTemplate.Replace("\r\n", string.Empty);

                // Removes each remaining "$#...#$" token. This covers placeholders for slots
                // without data and any such text that came in through article values: "Preis
                // $#Unbekannt#$ EUR" becomes "Preis  EUR". The Contains checks only skip the regex
                // when no delimiters are present.
                if (descWithTemplate.Contains("$#") && descWithTemplate.Contains("#$"))
                {
                    descWithTemplate = Regex.Replace(descWithTemplate, @"\$\#(.*?[^#$]?)\#\$", string.Empty);
                }

                // The same removal for leftover tokens that start with "$?#".
                if (descWithTemplate.Contains("$?#") && descWithTemplate.Contains("#$"))
                {
                    descWithTemplate = Regex.Replace(descWithTemplate, @"\$\?\#(.*?[^#$]?)\#\$", string.Empty);
                }

                // The result is returned, not stored. The article is changed only through the
                // description fields set near the top and any upload tasks started for images.
                return descWithTemplate;
            }
        }
    }
}
