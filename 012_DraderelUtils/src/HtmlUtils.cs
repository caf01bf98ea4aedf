/*
 * String helpers for HTML and URLs, built mostly on regular expressions rather than a parser. They
 * turn line breaks into <br> and back, pull URLs, anchors, stylesheet and image sources out of
 * markup, strip or replace tags, cut out the body, map special characters to and from named
 * entities and percent-encode a few characters. StripTags, HtmlOwnFormat and StripTag all end in
 * ReplaceTag, which first decodes escaped angle brackets and then rewrites each form of one tag.
 * checkURL and isJtlProductPage make live HTTP requests, and TidyHtml hands markup to the
 * TidyManaged library.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using TidyManaged;

namespace Draderel.Utils
{
    public static class HtmlUtils
    {
        /// <summary>
        /// When this is the first entry of onlyAllowedTags, StripTags allows no tag and strips
        /// every entry of HtmlTags.
        /// </summary>
        public static readonly string NoTag = "none";

        /// <summary>
        /// Only StripTags' allow-list mode uses this list: tags missing from it are never stripped
        /// in that mode, and the listed tags are stripped one after another in list order.
        /// </summary>
        public static readonly List<string> HtmlTags = new List<string>
        {
            "!doctype", "abbr", "acronym", "address", "applet", "area", "article", "aside", "audio", "a", "base",
            "basefont", "bdi", "bdo", "big", "blockquote", "body", "br", "button", "b", "canvas", "caption",
            "center", "cite", "code", "col", "colgroup", "datalist", "dd", "del", "details", "dfn", "dialog", "dir",
            "div",
            "dl", "dt", "em", "embed", "fieldset", "digcaption", "figure", "font", "footer", "form", "frame", "frameset",
            "h1", "h2", "h3", "h4", "h5", "h6", "head", "header", "hgroup", "hr", "html", "iframe", "img", "input",
            "ins",
            "i", "kbd", "keygen", "label", "legend", "li", "link", "main", "map", "mark", "menu", "menuitem", "meta",
            "meter", "nav", "noframes", "noscript", "object", "ol", "optgroup", "option", "output", "param", "pre",
            "progress", "p", "q", "rp", "rt", "ruby", "samp", "script", "section", "select", "small", "source", "span",
            "strike", "strong", "style", "sub", "summary", "sup", "s", "table", "td", "textarea", "tfoot", "th",
            "thread",
            "time", "title", "tr", "track", "tt", "ul", "u", "var", "video", "wbr", "xml", "xmp"
        };

        public static string ReplaceNewLine(this string htmlText)
        {
            // Environment.NewLine goes first, then "\r\n" before "\n", so "a\r\nb" becomes
            // "a<br>b" and not "a\r<br>b".
            return htmlText.Replace(Environment.NewLine, "<br>").Replace("\r\n", "<br>").Replace("\n", "<br>");
        }

        public static string ReplaceBr(this string htmlText, string additionBefore = "")
        {
            // Five spellings of the break tag are matched, case-sensitively, and additionBefore is
            // put in front of each new line.
            return htmlText.Replace("<br>", additionBefore + Environment.NewLine)
                .Replace("< br/>", additionBefore + Environment.NewLine)
                .Replace("<br />", additionBefore + Environment.NewLine)
                .Replace("<br/ >", additionBefore + Environment.NewLine)
                .Replace("<br/>", additionBefore + Environment.NewLine);
        }

        public static List<string> ExtractUrls(string inputText)
        {
            if (inputText == null)
            {
                return new List<string>();
            }
            var foundUrls = new List<string>();

            var regex = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            var matches = regex.Matches(inputText);

            foreach (Match match in matches)
            {
                foundUrls.Add(match.Value);
            }
            return foundUrls;
        }

        public static string RemoveLinks(string text)
        {
            // Matches are taken from the original text, lazily and across lines. Replace removes
            // every copy of an anchor at once, so the Contains check skips later duplicates that
            // are already gone.
            foreach (Match link in Regex.Matches(text, "(<a.*?>.*?</a>)", RegexOptions.Singleline))
            {
                var anchor = link.Groups[1].Value;
                if (text.Contains(anchor))
                {
                    text = text.Replace(anchor, string.Empty);
                }
            }
            return text;
        }

        public static List<HtmlLink> ExtractHtmlLinks(string inputText)
        {
            if (inputText == null)
            {
                return new List<HtmlLink>();
            }
            var foundHtmlLinks = new List<HtmlLink>();

            foreach (Match link in Regex.Matches(inputText, "(<a.*?>.*?</a>)", RegexOptions.Singleline))
            {
                var htmlLink = link.Groups[1].Value;
                // Name is the inner text with every tag and the whitespace around it removed: `<a
                // href="x.html"> Home </a>` gives Name "Home" and Url "x.html". Only a
                // double-quoted href is read; anything else leaves Url empty.
                var name = Regex.Replace(htmlLink, @"\s*<.*?>\s*", string.Empty, RegexOptions.Singleline);
                var hrefMatch = Regex.Match(htmlLink, "href=\\\"(.*?)\\\"", RegexOptions.Singleline);
                var url = hrefMatch.Success ? hrefMatch.Groups[1].Value : string.Empty;
                var newHtmlLink = new HtmlLink
                {
                    Name = name,
                    Url = url
                };
                foundHtmlLinks.Add(newHtmlLink);
            }
            return foundHtmlLinks;
        }

        public static List<string> ExtractCssSources(string text)
        {
            if (text == null)
            {
                return new List<string>();
            }
            var foundCssSources = new List<string>();

            foreach (
                Match match in
                    Regex.Matches(text, "<link[^>]*?href\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?stylesheet[^>]*?>",
                        RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                if (match.Groups.Count > 0 && match.Groups[1].Value.HasContent(false) &&
                    !foundCssSources.Contains(match.Groups[1].Value))
                {
                    foundCssSources.Add(match.Groups[1].Value);
                }
            }
            foreach (
                Match match in
                    Regex.Matches(text, "<link[^>]*?stylesheet[^>]*?href\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>",
                        RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                if (match.Groups.Count > 0 && match.Groups[1].Value.HasContent(false) &&
                    !foundCssSources.Contains(match.Groups[1].Value))
                {
                    foundCssSources.Add(match.Groups[1].Value);
                }
            }
            return foundCssSources;
        }

        public static List<string> ExtractImgSources(this string text)
        {
            if (text == null)
            {
                return new List<string>();
            }

            var foundImgSources = new List<string>();

            foreach (
                Match match in
                    Regex.Matches(text, "<img[^>]*?src\\s*=\\s*[\"']?([^'\" >]+?)[ '\"][^>]*?>",
                        RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                foundImgSources.Add(match.Groups[1].Value);
            }
            return foundImgSources;
        }

        public static string StripHtml(this string text, bool replaceWithWhitespace = false)
        {
            if (text == null)
            {
                return null;
            }
            // Removes any lazy "<...>" pair on one line, since "." does not cross a newline:
            // "a<b>c</b>" gives "ac", or "a c " with replaceWithWhitespace.
            text = Regex.Replace(text, "<.*?>", replaceWithWhitespace ? " " : string.Empty);
            return text;
        }

        public static string StripHtmlExtension(this string text, bool replaceWithWhitespaces = false)
        {
            return StripHtml(text, replaceWithWhitespaces);
        }

        /// <summary>
        ///     ACHTUNG: DisAllowedTags hat vorrang, wenn DisAllowedTags befüllt wird, wird OnlyAllowedTags gar nicht behandelt
        /// </summary>
        /// <param name="text"></param>
        /// <param name="disAllowedTags">zu entfernende Tags bzw. <none></none> für alle entfernen</param>
        /// <param name="onlyAllowedTags">einzig erlaubte Tags</param>
        /// <returns></returns>
        public static string StripTags(this string text, List<string> disAllowedTags,
            List<string> onlyAllowedTags = null)
        {
            // The code gives onlyAllowedTags priority: when it is non-empty, disAllowedTags is not
            // used at all.
            if (text == null)
            {
                return null;
            }

            // Allow-list mode: every HtmlTags entry not in the cleaned list is stripped. With
            // ["<b>"] only b tags stay, and for every other tag the markup goes while the text
            // between it remains.
            if (onlyAllowedTags != null && onlyAllowedTags.Count > 0)
            {
                var onlyClearedAllowedTags = new List<string>();
                if (!onlyAllowedTags[0].Equals(NoTag))
                {
                    onlyClearedAllowedTags = ClearTags(onlyAllowedTags);
                }

                foreach (var htmlTag in HtmlTags)
                {
                    if (!onlyClearedAllowedTags.Contains(htmlTag))
                    {
                        text = StripTag(text, htmlTag);
                    }
                }
            }
            else
            {
                // Block-list mode needs disAllowedTags to be non-null, because ClearTags
                // enumerates it.
                var clearedTags = ClearTags(disAllowedTags);
                foreach (var tag in clearedTags)
                {
                    text = StripTag(text, tag);
                }
            }
            return text;
        }

        public static List<string> ClearTags(List<string> tags)
        {
            // Keeps the order and any duplicates of the input.
            var clearedTags = new List<string>();
            foreach (var tag in tags)
            {
                clearedTags.Add(ClearTag(tag));
            }
            return clearedTags;
        }

        public static string ClearTag(string tag)
        {
            // Drops brackets and slashes anywhere and lowercases, so "</B>" becomes "b".
            return tag.Replace("<", string.Empty)
                .Replace(">", string.Empty)
                .Replace("/", string.Empty)
                .Trim().ToLower();
        }

        public static string HtmlOwnFormat(string text, Dictionary<string, string> format)
        {
            foreach (var pair in format)
            {
                // The key is found with a culture-aware, case-insensitive search. Keys with a
                // slash skip ClearTag and are used verbatim: "/b" rewrites only "</b>", while "b"
                // rewrites opening and closing b tags to the same value.
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, pair.Key, CompareOptions.IgnoreCase) >= 0)
                {
                    text = ReplaceTag(text, pair.Key, pair.Value, !pair.Key.Contains("/"));
                }
            }
            return text;
        }

        public static string ReplaceTag(string text, string tag, string replacement, bool clearTags = true)
        {
            // prepare replacement tags
            text = text.Replace("&lt;", "<");
            // Escaped angle brackets and slashes across the whole text are decoded first, so
            // escaped markup also becomes real tags and gets matched. Only these lowercase percent
            // forms are handled, and the decoded text is returned even when the tag is empty.
            text = text.Replace("%3c", "<");
            text = text.Replace("&gt;", ">");
            text = text.Replace("%3e", ">");
            text = text.Replace("%2f", "/");

            var clearedTag = clearTags ? ClearTag(tag) : tag;
            var newText = text;
            if (clearedTag.Length > 0)
            {
                // Rewrites the form with attributes (tag name, space, anything up to ">"), the
                // bare and the closing form, then the "<?tag" forms. Matching ignores case and
                // stays on one line: ReplaceTag("<P class=x>Hi</p>", "p", "") gives "Hi".
                newText = Regex.Replace(newText, string.Format("(<{0} .*?>)", clearedTag), replacement,
                    RegexOptions.IgnoreCase);
                newText = Regex.Replace(newText, string.Format("(<{0}>)", clearedTag), replacement, RegexOptions.IgnoreCase);
                newText = Regex.Replace(newText, string.Format("(</{0}>)", clearedTag), replacement, RegexOptions.IgnoreCase);

                newText = Regex.Replace(newText, string.Format(@"(<\?{0} .*?>)", clearedTag), replacement,
                    RegexOptions.IgnoreCase);
                newText = Regex.Replace(newText, string.Format(@"(<\?{0}>)", clearedTag), replacement,
                    RegexOptions.IgnoreCase);

                // For the xml tag, "o" tags are also removed through a recursive call, always with
                // an empty replacement.
                if (clearedTag.Equals("xml"))
                    newText = ReplaceTag(newText, "o", string.Empty, clearTags);
            }

            return newText;
        }

        public static string StripTag(this string text, string tag)
        {
            return ReplaceTag(text, tag, string.Empty);
        }

        public static string StripTagsExtension(this string text, List<string> disAllowedTags, List<string> onlyAllowedTags)
        {
            return StripTags(text, disAllowedTags, onlyAllowedTags);
        }

        public static string ExtractBody(this string inputText)
        {
            if (inputText == null)
            {
                return null;
            }

            if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(inputText, "<body", CompareOptions.IgnoreCase) >= 0)
            {
                // Regex.Split keeps the captured group, so a match gives [before, attributes,
                // after] and index 2 is the text after the opening body tag. "<html><body
                // class=a>X</body></html>" yields "X<" + "/body></html>", and the second split
                // cuts that down to "X".
                var resultParts =
                    Regex.Split(inputText, "<body(.*?[^>]?)>", RegexOptions.IgnoreCase);
                if (resultParts.Length > 1)
                {
                    inputText = resultParts[2];
                }
                if (
                    CultureInfo.CurrentCulture.CompareInfo.IndexOf(inputText, "</body", CompareOptions.IgnoreCase) >= 0)
                {
                    resultParts = Regex.Split(inputText, "</body(.*?[^>]?)>", RegexOptions.IgnoreCase);
                    if (resultParts.Length > 1)
                    {
                        inputText = resultParts[0];
                    }
                }
            }
            return inputText;
        }

        public static string StripControlCharacters(this string inputText)
        {
            if (inputText == null)
            {
                return null;
            }
            var chars = inputText.ToCharArray();
            var retChars = new char[chars.Length];
            var idx = 0;
            for (var i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                // Drops every character up to 0x1F, including tab, CR and LF, while 0x7F is kept:
                // "a\tb\n" becomes "ab".
                if (c > 0x1f)
                    retChars[idx++] = c;
            }
            return new string(retChars, 0, idx);
        }

        /// <summary>
        ///     replaces whitespaces by '+'
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncodeWhitespaces(this string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace(" ", "+");
        }

        public static string FixEncode(this string inputText)
        {
            if (inputText == null)
            {
                return null;
            }
            // "%" itself is not encoded, so escapes already present stay; then any "%0D" or "%0d"
            // is removed. "a:b/c" becomes "a%3Ab%2Fc".
            inputText = inputText.Replace(":", "%3A");
            inputText = inputText.Replace(",", "%2C");
            inputText = inputText.Replace("/", "%2F");
            inputText = inputText.Replace(@"\", "%5C");
            inputText = inputText.Replace("*", "%2A");
            inputText = inputText.Replace("%0D", string.Empty);
            return inputText.Replace("%0d", string.Empty);
        }

        public static bool validateURL(string url)
        {
            if (url == null || !url.HasContent(false))
            {
                return false;
            }
            if (!url.Contains("."))
            {
                return false;
            }
            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }
            return Regex.IsMatch(url,
                @"^(ht|f|sf)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_]*)?$");
        }

        public static bool isJtlProductPage(string url)
        {
            // Makes two requests: a HEAD through checkURL that must not redirect, then a GET with
            // WebClient. Any exception on the way gives false.
            if (!checkURL(url, false))
            {
                return false;
            }
            var response = string.Empty;
            try
            {
                using (var client = new WebClient())
                {
                    response = client.DownloadString(url);
                }
            }
            catch
            {
                return false;
            }
            if (!response.HasContent(false))
            {
                return false;
            }
            try
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(response);
                // The page must hold an element with this id whose class is exactly
                // "current_article" and whose name is exactly "a"; a class attribute with several
                // values fails.
                var root = doc.GetElementbyId("AktuellerkArtikel");
                if (root == null)
                {
                    return false;
                }
                if (!root.HasAttributes)
                {
                    return false;
                }
                if (!root.Attributes.Contains("class"))
                {
                    return false;
                }
                if (!root.Attributes.Contains("name"))
                {
                    return false;
                }
                foreach (var attribute in root.Attributes)
                {
                    if (attribute.Name.Equals("class"))
                    {
                        if (!attribute.Value.Equals("current_article"))
                        {
                            return false;
                        }
                    }
                    if (attribute.Name.Equals("name"))
                    {
                        if (!attribute.Value.Equals("a"))
                        {
                            return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        ///     checks if a URL is available
        /// </summary>
        /// <param name="url">URL to check</param>
        /// <param name="allowRedirect"></param>
        /// <returns></returns>
        public static bool checkURL(this string url, bool allowRedirect = true)
        {
            // Returns true when the URL answers and, with allowRedirect false, was not redirected
            // elsewhere. Input without a dot is rejected before any request.
            if (url == null || !url.HasContent(false))
            {
                return false;
            }
            if (!url.Contains("."))
            {
                return false;
            }
            if (!url.Contains("://"))
            {
                url = "http://" + url;
            }
            // These ServicePointManager settings are process-wide, so calling this changes them
            // for every later request in the process.
            ServicePointManager.Expect100Continue = ApiRequest.Expect100Continue;
            ServicePointManager.UseNagleAlgorithm = ApiRequest.UseNagleAlgorithm;
            ServicePointManager.DefaultConnectionLimit = ApiRequest.ParallelConnectionLimit;
            var returnValue = false;
            if (url == null)
            {
                returnValue = false;
            }

            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = ProxyUtils.DefaultProxy;
                request.Timeout = 30000;
                if (!allowRedirect)
                {
                    request.AllowAutoRedirect = false;
                    // Without redirects a HEAD request is used and the response is checked here,
                    // not followed.
                    request.Method = "HEAD";
                }

                response = (HttpWebResponse)request.GetResponse();
                // A status that makes GetResponse throw ends in false through the catch. A final
                // host whose name contains "dns" also counts as unavailable.
                returnValue = !response.ResponseUri.Host.ToLower().Contains("dns");

                if (!allowRedirect)
                {
                    if (response.StatusCode == HttpStatusCode.Found || response.StatusCode == HttpStatusCode.SeeOther)
                    {
                        returnValue = false;
                    }
                    // GetResponseHeader gives an empty string when Location is missing. A Location
                    // that differs from the URL once schemes are removed counts as a redirect.
                    var newLocation = response.GetResponseHeader("Location").Replace("https://", string.Empty)
                        .Replace("http://", string.Empty);
                    if (newLocation.HasContent(false))
                    {
                        if (!newLocation.Equals(url.Replace("https://", string.Empty).Replace("http://", string.Empty)))
                        {
                            returnValue = false;
                        }
                    }
                }
            }
            catch
            {
                returnValue = false;
            }
            finally
            {
                TryUtils.DoCatched(() => { request = null; });
                if (response != null)
                {
                    // Closing the response frees the connection; errors while closing are ignored.
                    TryUtils.DoCatched(() => { response.Close(); });
                }
                TryUtils.DoCatched(() => { response = null; });
            }
            return returnValue;
        }

        /// <summary>
        ///     Converts a special chars to a representative html encoded output
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string convertHtmlEncoded(this string input)
        {
            if (input == null)
            {
                return null;
            }
            // Decodes only these named entities; "&amp;" and numeric entities are left untouched.
            return input.Replace("&Auml;", "Ä")
                .Replace("&auml;", "ä")
                .Replace("&Ouml;", "Ö")
                .Replace("&ouml;", "ö")
                .Replace("&Uuml;", "Ü")
                .Replace("&uuml;", "ü")
                .Replace("&szlig;", "ß")
                .Replace("&nbsp;", " ")
                .Replace("&euro;", "€")
                .Replace(@"&nbsp;", " ");
        }

        /// <summary>
        ///     Converts a special chars to &xxx;
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string convertSonderzeichen(this string input)
        {
            if (input == null)
            {
                return null;
            }
            //http://aktuell.de.selfhtml.org/artikel/javascript/sonderzeichen/
            return input.Replace("Ä", "&Auml;")
                .Replace("ä", "&auml;")
                .Replace("Ö", "&Ouml;")
                .Replace("ö", "&ouml;")
                .Replace("Ü", "&Uuml;")
                .Replace("ü", "&uuml;")
                .Replace("ß", "&szlig;")
                .Replace("Ë", "&Euml;")
                .Replace("ë", "&euml;")
                .Replace("Ï", "&Iuml;")
                .Replace("ï", "&iuml;")
                .Replace("Ÿ", "&Yuml;")
                .Replace("ÿ", "&yuml;")
                .Replace("©", "&copy;")
                .Replace("®", "&reg;")
                .Replace("™", "&trade;")
                .Replace("«", "&laquo;")
                .Replace("»", "&raquo;")
                .Replace("•", "&bull;")
                .Replace("·", "&middot;")
                .Replace("¨", "&uml;")
                .Replace("…", "&hellip;")
                .Replace("¡", "&iexcl;")
                .Replace("¿", "&iquest;")
                .Replace("¦", "&brvbar;")
                .Replace("§", "&sect;")
                .Replace("º", "&ordm;")
                .Replace("ª", "&ordf;")
                .Replace("¯", "&macr;")
                .Replace("¶", "&para;")
                .Replace("†", "&dagger;")
                .Replace("‡", "&Dagger;")
                .Replace("°", "&deg;")
                .Replace("¢", "&cent;")
                .Replace("€", "&euro;")
                .Replace("£", "&pound;")
                .Replace("¤", "&curren;")
                .Replace("¥", "&yen;")
                .Replace("ƒ", "&fnof;")
                .Replace("¹", "&sup1;")
                .Replace("²", "&sup2;")
                .Replace("³", "&sup3;")
                .Replace("´", "&acute;")
                .Replace("¸", "&cedil;")
                .Replace("‰", "&permill;")
                .Replace("½", "&frac12;")
                .Replace("¼", "&frac14;")
                .Replace("¾", "&frac34;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;");
        }

        public static bool ContainsHtml(this string text)
        {
            if (text == null)
            {
                return false;
            }
            // Any "<" followed later by ">" with something in between counts, so "1<2>3" also
            // returns true.
            var htmlRegex = new Regex(@"<[^>]+>");
            return htmlRegex.IsMatch(text);
        }

        public static string TidyHtml(this string dirtyHtml, bool encodeSpecialchars = true)
        {
            // Text without markup, and null, are returned unchanged without going through Tidy.
            if (!dirtyHtml.ContainsHtml())
            {
                return dirtyHtml;
            }

            try
            {
                if (encodeSpecialchars)
                {
                    dirtyHtml = convertSonderzeichen(dirtyHtml);
                    // Quotes and apostrophes are turned back so the attribute quoting stays intact
                    // for Tidy.
                    dirtyHtml = dirtyHtml.Replace("&apos;", "'");
                    dirtyHtml = dirtyHtml.Replace("&quot;", "\"");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                using (var doc = Document.FromString(dirtyHtml))
                {
                    doc.CleanWord2000 = true;
                    doc.LineBreakBeforeBR = false;
                    // Only the body content is returned, and WrapAt 0 turns off line wrapping.
                    doc.OutputBodyOnly = AutoBool.Yes;
                    doc.Quiet = true;
                    doc.WrapAt = 0;
                    doc.CleanAndRepair();

                    return doc.Save();
                }
            }
            catch (Exception)
            {
            }
            // When Tidy throws, the caller gets the text after the special-character encoding, not
            // the original input.
            return dirtyHtml;
        }
    }
}
