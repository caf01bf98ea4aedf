/*
 * Resolves a shop Artikel to a TArtikel row and writes its id into WawiId, refreshing the name,
 * the EAN and sometimes the chosen variant. LoadMapping calls LoadMappingWithoutFallback, which
 * tries in turn a variant's parent, the barcode (retried with a leading zero for 12-character
 * codes), the article number, the shop id as an article number, the exact name and then a name
 * prefix. Where several rows match, a single row that TArtikelShop.IsShopActive reports as active
 * is preferred. CheckHinweis narrows a mapped parent to one child by comparing the Hinweis with
 * property value names. It calls LoadMapping with checkHinweis false so that it never recurses.
 */
namespace Draderel.Wawi.JTL.NewTable
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Draderel.Common;
    using Draderel.Common.Database;
    using Draderel.Common.Database.Unicorn;
    using Draderel.Common.Interface;
    using Draderel.Common.Logging;
    using Draderel.Common.Settings;
    using Draderel.Common.Utils;
    using Draderel.Utils;
    using Draderel.Wawi.JTL.Table;

    #endregion

    public partial class TArtikel : WawiTable
    {
        /// <summary>
        /// Picks a child row for a mapped article from its Hinweis text. It gathers the rows whose
        /// VaterArtikel is WawiId. If there are none, it loads the row itself and, when that row
        /// has a parent, takes the parent's children, so a mapped child can move to a sibling. A
        /// single candidate is taken directly. With several, a candidate wins by an exact hit on
        /// every token, or else by the best summed score if that score is at least 0.7. Each choice
        /// calls LoadMapping with checkHinweis false, which re-enters with a positive WawiId and
        /// only refreshes the name.
        /// </summary>
        private static void CheckHinweis(DatabaseConnector wawi, UShop shop, Artikel artikel, ShopSettings shopSettings)
        {
            // Any failure in the queries is logged as a warning, and WawiId keeps whatever value
            // it held when the exception occurred.
            try
            {
                // Without a Hinweis, or with an unmapped article (WawiId zero or negative),
                // nothing is changed.
                if (artikel.Hinweis.HasContent() && artikel.WawiId > 0)
                {
                    var artikels = wawi.Select<TArtikel>().Where(Columns.VaterArtikel, artikel.WawiId).Execute();
                    // A null or empty child list means WawiId may itself be a child, so the
                    // fallback below looks at its siblings instead.
                    if (artikels == null || artikels.Count == 0)
                    {
                        var sub = wawi.Select<TArtikel>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                        if (sub != null && sub.VaterArtikel > 0)
                        {
                            artikels = wawi.Select<TArtikel>().Where(Columns.VaterArtikel, sub.VaterArtikel).Execute();
                        }
                    }

                    if (artikels != null && artikels.Count > 0)
                    {
                        // A single candidate needs no scoring, even if the Hinweis names none of
                        // its properties.
                        if (artikels.Count == 1)
                        {
                            artikel.WawiId = artikels[0].Id;
                            LoadMapping(wawi, shop, artikel, shopSettings, false);
                        }
                        else
                        {
                            // The Hinweis is cut into words at these characters, so 'Rot; XL'
                            // gives the tokens 'Rot' and 'XL', and 'Farbe: Rot' gives 'Farbe' and
                            // 'Rot'.
                            char[] delimiterChars = { ',', ';', '-', ' ', ':', '=' };
                            var tokens = artikel.Hinweis.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            // A Hinweis made only of delimiters leaves no tokens, and the article
                            // keeps its current mapping.
                            if (tokens.Length == 0)
                            {
                                return;
                            }

                            // Holds the summed correlation per candidate. It is used only when no
                            // candidate matches every token exactly.
                            Dictionary<TArtikel, float> scores = new Dictionary<TArtikel, float>();
                            foreach (var candidate in artikels)
                            {
                                float specialMatch = 0;
                                // A candidate's property values come from its EigenschaftKombi. A
                                // candidate whose list is null still gets a score of 0 below.
                                var eigenschaftWerte = wawi.Select<TEigenschaftKombiWert>().Where(TEigenschaftKombiWert.Columns.EigenschaftKombi, candidate.EigenschaftKombi).Execute();
                                if (eigenschaftWerte != null)
                                {
                                    int countSpecialMatch = 0;
                                    foreach (var wert in eigenschaftWerte)
                                    {
                                        // Only the name row with Sprache 1 is compared. A value
                                        // without such a row, or with an empty name, adds nothing
                                        // to the score.
                                        var definition = wawi.Select<TEigenschaftWertSprache>().Where(TEigenschaftWertSprache.Columns.EigenschaftWert, wert.EigenschaftWert).Where(TEigenschaftWertSprache.Columns.Sprache, 1).ExecuteFirst();
                                        if (definition != null)
                                        {
                                            if (!definition.Name.HasContent())
                                            {
                                                continue;
                                            }

                                            foreach (var token in tokens)
                                            {
                                                // Each token is compared with each value name. A
                                                // candidate with two values and a Hinweis with two
                                                // tokens therefore takes four comparisons, and all
                                                // four correlations are added to specialMatch.
                                                float correlation = (new MyStringComparer()
                                                {
                                                    IgnoreCase = true
                                                }).IsEqual(token, definition.Name);

                                                specialMatch += correlation;
                                                // A correlation within 0.0001 of 1.0 counts as an
                                                // exact hit, and countSpecialMatch counts such
                                                // token/value pairs.
                                                if (MathUtils.IsApproximatelyEqual(correlation, 1.0, 0.0001))
                                                {
                                                    countSpecialMatch++;
                                                }
                                            }
                                        }
                                    }

                                    // Exact-hit rule, by example: with the tokens 'Rot' and 'XL'
                                    // and a candidate whose values are named 'Rot' and 'XL', the
                                    // two exact hits equal the two tokens. That candidate is taken
                                    // at once and the remaining candidates are not scored.
                                    // Candidates are visited in query order, so the first one that
                                    // qualifies wins.
                                    if (countSpecialMatch == tokens.Length)
                                    {
                                        artikel.WawiId = candidate.Id;
                                        LoadMapping(wawi, shop, artikel, shopSettings, false);
                                        return;
                                    }
                                }

                                // Only candidates without a full exact match reach this point.
                                // Their summed correlations decide below.
                                scores.Add(candidate, specialMatch);
                            }

                            if (scores.Count > 0)
                            {
                                // With one scored candidate, it is taken whatever its score.
                                if (scores.Count == 1)
                                {
                                    artikel.WawiId = scores.First().Key.Id;
                                    LoadMapping(wawi, shop, artikel, shopSettings, false);
                                    return;
                                }

                                // Sorted with the highest total first, and the best candidate is
                                // used only if its total reaches 0.7. With totals of 0.9 and 0.4
                                // the first candidate wins. With 0.6 and 0.5 the article keeps its
                                // current mapping.
                                var result = scores.OrderByDescending(i => i.Value);
                                if (result.First().Value >= 0.7)
                                {
                                    artikel.WawiId = result.First().Key.Id;
                                    LoadMapping(wawi, shop, artikel, shopSettings, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Public entry point. It runs the full lookup and, if that finds nothing, undoes its
        /// changes for raw articles. The number, EAN and name are saved first because the lookup
        /// may rewrite them, for instance by prefixing a 0 to a 12-character EAN or by taking a
        /// name from the database. Passing checkHinweis false skips the variant choice in
        /// CheckHinweis throughout the lookup.
        /// </summary>
        public static void LoadMapping(DatabaseConnector wawi, UShop shop, Artikel artikel, ShopSettings shopSettings, bool checkHinweis = true)
        {
            string oldArticleNummer = artikel.ArtikelNummer;
            string oldArticleEan = artikel.Ean;
            string oldArticleName = artikel.Name;

            LoadMappingWithoutFallback(wawi, shop, artikel, shopSettings, checkHinweis);
            if (artikel.WawiId <= 0)
            {
                // Only an article that is still unmapped and carries Artikel.RawPrefix in its
                // number or name gets the three saved values back and the Simple type. An unmapped
                // article without the prefix keeps whatever the lookup wrote, such as a padded
                // EAN.
                if (artikel.ArtikelNummer.Contains(Artikel.RawPrefix) || artikel.Name.Contains(Artikel.RawPrefix))
                {
                    artikel.ArtikelType = ArticleType.Simple;
                    artikel.ArtikelNummer = oldArticleNummer;
                    artikel.Ean = oldArticleEan;
                    artikel.Name = oldArticleName;
                }
            }
        }

        /// <summary>
        /// Does the lookup itself and writes the result into artikel in place. It returns nothing,
        /// so callers read WawiId afterwards to see whether a row was found. Most strategies that
        /// find a unique row set WawiId and return at once. The single-hit article number, shop id,
        /// name and name-prefix branches instead fall through to the CheckHinweis call at the end.
        /// An article that arrives with a positive WawiId is not searched again; only its name is
        /// refreshed.
        /// </summary>
        public static void LoadMappingWithoutFallback(DatabaseConnector wawi, UShop shop, Artikel artikel, ShopSettings shopSettings, bool checkHinweis = true)
        {
            // Any exception not handled by an inner catch ends the lookup with a logged warning.
            // artikel is left in whatever state it had reached.
            try
            {
                Log.ReleaseVerbose("map article");
                // Databases older than JtlConnector.MinVersion are handled entirely by
                // TArtikel2.LoadMapping. None of the steps below run for them, including
                // CheckHinweis.
                if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
                {
                    TArtikel2.LoadMapping(wawi, artikel);
                    return;
                }

                if (artikel.WawiId <= 0)
                {
                    // A negative WawiId with a mapped parent marks a variant without its own
                    // combination row. It borrows the parent's id, and CheckHinweis may then move
                    // it to one of the parent's children.
                    if (artikel.WawiId < 0 && artikel.Parent != null && artikel.Parent.WawiId > 0)
                    {
                        Log.ReleaseVerbose("article is variant, not variantcombination");
                        artikel.WawiId = artikel.Parent.WawiId;
                        // A missing name, or one that still holds the raw prefix, is replaced from
                        // the parent before CheckHinweis runs.
                        if (!artikel.Name.HasContent() || artikel.Name.Contains(Artikel.RawPrefix))
                        {
                            artikel.Name = TArtikel.GetName(artikel.WawiId, wawi, shopSettings);
                        }

                        // The EAN is filled only when HasContent(true) rejects the current value.
                        // The row's Barcode is copied through ExceptionUtils.DoCatched, as every
                        // Barcode copy in this method is.
                        if (!artikel.Ean.HasContent(true))
                        {
                            TArtikel tArtikelForEan = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst();
                            if (tArtikelForEan != null)
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    artikel.Ean = tArtikelForEan.Barcode;
                                }, false, Log.LogLevel.Wtf);
                            }
                        }

                        if (checkHinweis)
                        {
                            CheckHinweis(wawi, shop, artikel, shopSettings);
                        }

                        // The name is read after CheckHinweis and from artikel.WawiId, so it
                        // follows the row that CheckHinweis settled on. GetName's 'unknown' result
                        // never overwrites the name.
                        string articlename = GetName(artikel.WawiId, wawi, shopSettings);
                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                        {
                            artikel.Name = articlename;
                        }

                        return;
                    }

                    // search for mapping
                    List<TArtikel> tArtikels = null;
                    // The barcode search runs first. A query failure is swallowed and treated like
                    // having no hit.
                    if (artikel.Ean.HasContent(true))
                    {
                        try
                        {
                            tArtikels = wawi.Select<TArtikel>().Where(Columns.Barcode, artikel.Ean).Execute();
                        }
                        catch
                        {
                        }

                        if (tArtikels != null && tArtikels.Count > 0)
                        {
                            // When several rows share the barcode, the code first keeps only rows
                            // that are active in the shop. It then tries a match by article
                            // number, and otherwise takes the first row.
                            if (tArtikels.Count > 1)
                            {
                                try
                                {
                                    List<TArtikel> temp = new List<TArtikel>();

                                    foreach (var e in tArtikels)
                                    {
                                        // IsShopActive returns a nullable result, and only an
                                        // explicit true keeps the row, so both null and false drop
                                        // it. The Artikel passed in is a throwaway that carries
                                        // only the row id.
                                        var active = TArtikelShop.IsShopActive(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger), new Artikel() { WawiId = e.Id });
                                        if (active != null)
                                        {
                                            if (active == true)
                                            {
                                                temp.Add(e);
                                            }
                                        }
                                    }

                                    // Exactly one active row wins. Zero or several active rows
                                    // fall through to the article number comparison, and so does
                                    // any exception thrown by the activity checks.
                                    if (temp.Count == 1)
                                    {
                                        artikel.WawiId = temp[0].Id;
                                        if (checkHinweis)
                                        {
                                            CheckHinweis(wawi, shop, artikel, shopSettings);
                                        }

                                        string articlename = GetName(temp[0].Id, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }

                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }

                                // artnr
                                foreach (var e in tArtikels)
                                {
                                    // Article numbers are compared ignoring case and surrounding
                                    // whitespace, so ' ab-12 ' matches 'AB-12'. The first matching
                                    // row in query order wins.
                                    if (e.ArtNr.ToLower().Trim().Equals(artikel.ArtikelNummer.ToLower().Trim()))
                                    {
                                        Log.ReleaseVerbose("found article by ean and artnr");
                                        artikel.WawiId = e.Id;

                                        if (checkHinweis)
                                        {
                                            CheckHinweis(wawi, shop, artikel, shopSettings);
                                        }

                                        string articlename = GetName(e.Id, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }

                                        return;
                                    }
                                }
                            }

                            // Reached with a single hit, or when neither the active filter nor the
                            // number comparison settled a multi-hit. In both cases the first row
                            // returned by the query is used.
                            Log.ReleaseVerbose("found article by ean");
                            artikel.WawiId = tArtikels[0].Id;
                            if (checkHinweis)
                            {
                                CheckHinweis(wawi, shop, artikel, shopSettings);
                            }

                            string firstHitName = GetName(tArtikels[0].Id, wawi, shopSettings);
                            // 'unknown' is GetName's result for a failed lookup, so it is never
                            // written over the name. The same check guards every name update in
                            // this file.
                            if (firstHitName.HasContent() && !firstHitName.Equals("unknown"))
                            {
                                artikel.Name = firstHitName;
                            }

                            return;
                        }

                        // With no barcode hit, a 12-character EAN gets a leading 0, so
                        // '123456789012' is searched again as '0123456789012'. The padded value
                        // stays in artikel.Ean, and LoadMapping restores the old value only for
                        // raw articles.
                        if (artikel.Ean.Length == 12)
                        {
                            Log.ReleaseVerbose("ean.length = 12, search again in database with 0 as prefix for ean");
                            artikel.Ean = $"0{artikel.Ean}";
                        }

                        // The query is repeated with the current EAN whether or not it was padded.
                        try
                        {
                            tArtikels = wawi.Select<TArtikel>().Where(Columns.Barcode, artikel.Ean).Execute();
                        }
                        catch
                        {
                        }

                        // The same rules apply as in the first pass: the active filter first, then
                        // the article number, then the first row.
                        if (tArtikels != null && tArtikels.Count > 0)
                        {
                            if (tArtikels.Count > 1)
                            {
                                try
                                {
                                    List<TArtikel> temp = new List<TArtikel>();

                                    foreach (var e in tArtikels)
                                    {
                                        // As above, only rows for which IsShopActive returns true
                                        // are kept.
                                        var active = TArtikelShop.IsShopActive(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger), new Artikel() { WawiId = e.Id });
                                        if (active != null)
                                        {
                                            if (active == true)
                                            {
                                                temp.Add(e);
                                            }
                                        }
                                    }

                                    if (temp.Count == 1)
                                    {
                                        artikel.WawiId = temp[0].Id;
                                        if (checkHinweis)
                                        {
                                            CheckHinweis(wawi, shop, artikel, shopSettings);
                                        }

                                        string articlename = GetName(temp[0].Id, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }

                                        return;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }

                                // artnr
                                foreach (var e in tArtikels)
                                {
                                    if (e.ArtNr.ToLower().Trim().Equals(artikel.ArtikelNummer.ToLower().Trim()))
                                    {
                                        Log.ReleaseVerbose("found article by ean and artnr");
                                        artikel.WawiId = e.Id;

                                        if (checkHinweis)
                                        {
                                            CheckHinweis(wawi, shop, artikel, shopSettings);
                                        }

                                        string articlename = GetName(e.Id, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }

                                        return;
                                    }
                                }
                            }

                            Log.ReleaseVerbose("found article by ean");
                            artikel.WawiId = tArtikels[0].Id;
                            if (checkHinweis)
                            {
                                CheckHinweis(wawi, shop, artikel, shopSettings);
                            }

                            string firstHitName = GetName(tArtikels[0].Id, wawi, shopSettings);
                            if (firstHitName.HasContent() && !firstHitName.Equals("unknown"))
                            {
                                artikel.Name = firstHitName;
                            }

                            return;
                        }
                    }

                    // The article number search runs when the EAN was empty or when both barcode
                    // passes found nothing.
                    List<TArtikel> tArtikelFallbackArtNr = null;
                    try
                    {
                        tArtikelFallbackArtNr = wawi.Select<TArtikel>().Where(Columns.ArtNr, artikel.ArtikelNummer).Execute();
                    }
                    catch
                    {
                    }

                    // A unique number match is taken without an activity check. The method then
                    // falls through to the CheckHinweis call at the end instead of returning.
                    if (tArtikelFallbackArtNr != null && tArtikelFallbackArtNr.Count == 1)
                    {
                        Log.ReleaseVerbose("found article by artnr");
                        artikel.WawiId = tArtikelFallbackArtNr[0].Id;
                        // Only an empty EAN is filled from the matched row's Barcode. An EAN that
                        // is already set is kept even if it differs.
                        if (!artikel.Ean.HasContent(true))
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                artikel.Ean = tArtikelFallbackArtNr[0].Barcode;
                            }, false, Log.LogLevel.Wtf);
                        }

                        string articlename = GetName(tArtikelFallbackArtNr[0].Id, wawi, shopSettings);
                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                        {
                            artikel.Name = articlename;
                        }
                    }
                    else
                    {
                        try
                        {
                            // With several rows for this number, a single shop-active row is taken
                            // and the method returns. With no active row or several of them, or
                            // when an exception occurs, the search goes on with the shop id.
                            if (tArtikelFallbackArtNr.Count > 1)
                            {
                                List<TArtikel> temp = new List<TArtikel>();

                                foreach (var e in tArtikelFallbackArtNr)
                                {
                                    var active = TArtikelShop.IsShopActive(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger), new Artikel() { WawiId = e.Id });
                                    if (active != null)
                                    {
                                        if (active == true)
                                        {
                                            temp.Add(e);
                                        }
                                    }
                                }

                                if (temp.Count == 1)
                                {
                                    artikel.WawiId = temp[0].Id;
                                    if (checkHinweis)
                                    {
                                        CheckHinweis(wawi, shop, artikel, shopSettings);
                                    }

                                    string articlename = GetName(temp[0].Id, wawi, shopSettings);
                                    if (articlename.HasContent() && !articlename.Equals("unknown"))
                                    {
                                        artikel.Name = articlename;
                                    }

                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }

                        // fallback by id from shopId
                        tArtikelFallbackArtNr = null;
                        try
                        {
                            // The shop's own id is tried as an article number, with the same
                            // single-hit and active-filter rules as the number search.
                            tArtikelFallbackArtNr = wawi.Select<TArtikel>().Where(Columns.ArtNr, artikel.ShopId).Execute();
                        }
                        catch
                        {
                        }

                        // As in the number branch, a unique hit sets WawiId and the EAN but does
                        // not return, leaving CheckHinweis to the end of the method.
                        if (tArtikelFallbackArtNr != null && tArtikelFallbackArtNr.Count == 1)
                        {
                            Log.ReleaseVerbose("found article by artnr from shopId");
                            artikel.WawiId = tArtikelFallbackArtNr[0].Id;
                            if (!artikel.Ean.HasContent(true))
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    artikel.Ean = tArtikelFallbackArtNr[0].Barcode;
                                }, false, Log.LogLevel.Wtf);
                            }

                            string articlename = GetName(tArtikelFallbackArtNr[0].Id, wawi, shopSettings);
                            if (articlename.HasContent() && !articlename.Equals("unknown"))
                            {
                                artikel.Name = articlename;
                            }
                        }
                        else
                        {
                            try
                            {
                                // With several rows, the shop-active filter decides. If it does
                                // not settle on one row, the name searches follow.
                                if (tArtikelFallbackArtNr.Count > 1)
                                {
                                    List<TArtikel> temp = new List<TArtikel>();

                                    foreach (var e in tArtikelFallbackArtNr)
                                    {
                                        var active = TArtikelShop.IsShopActive(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger), new Artikel() { WawiId = e.Id });
                                        if (active != null)
                                        {
                                            if (active == true)
                                            {
                                                temp.Add(e);
                                            }
                                        }
                                    }

                                    if (temp.Count == 1)
                                    {
                                        artikel.WawiId = temp[0].Id;
                                        if (checkHinweis)
                                        {
                                            CheckHinweis(wawi, shop, artikel, shopSettings);
                                        }

                                        string articlename = GetName(temp[0].Id, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }

                                        return;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }

                            List<TArtikelBeschreibung> tArtikelBeschreibungFallbackArtNr = null;
                            try
                            {
                                // Looks for an exact name match in the description table. Its
                                // Artikel column holds the TArtikel id that becomes WawiId.
                                tArtikelBeschreibungFallbackArtNr = wawi.Select<TArtikelBeschreibung>().Where(TArtikelBeschreibung.Columns.Name, artikel.Name).Execute();
                            }
                            catch
                            {
                            }

                            // A unique name hit is mapped without an activity check. The name is
                            // not refreshed in this branch, and CheckHinweis at the end may still
                            // change the variant.
                            if (tArtikelBeschreibungFallbackArtNr != null && tArtikelBeschreibungFallbackArtNr.Count == 1)
                            {
                                Log.ReleaseVerbose("found article by name");
                                artikel.WawiId = tArtikelBeschreibungFallbackArtNr[0].Artikel;
                                if (!artikel.Ean.HasContent(true))
                                {
                                    try
                                    {
                                        // The EAN needs the TArtikel row, so that row is loaded by
                                        // the new WawiId. If the load fails, the EAN stays empty.
                                        var tArtikelFallback = wawi.Select<TArtikel>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                                        if (tArtikelFallback != null)
                                        {
                                            ExceptionUtils.DoCatched(() =>
                                            {
                                                artikel.Ean = tArtikelFallback.Barcode;
                                            }, false, Log.LogLevel.Wtf);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // When several descriptions share the name, each is resolved
                                    // to its TArtikel row. Rows that do not load are skipped, and
                                    // the activity rule must leave a single survivor.
                                    if (tArtikelBeschreibungFallbackArtNr.Count > 1)
                                    {
                                        List<TArtikel> temp = new List<TArtikel>();

                                        // WawiId is only set once a single candidate is active;
                                        // if none or several are, the article stays unmapped and
                                        // the prefix search below can still map it.
                                        foreach (var e in tArtikelBeschreibungFallbackArtNr)
                                        {
                                            var tArtikelFallback = wawi.Select<TArtikel>().Where(Columns.ID, e.Artikel).ExecuteFirst();
                                            if (tArtikelFallback != null)
                                            {
                                                var active = TArtikelShop.IsShopActive(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger), new Artikel() { WawiId = tArtikelFallback.Id });
                                                if (active != null)
                                                {
                                                    if (active == true)
                                                    {
                                                        temp.Add(tArtikelFallback);
                                                    }
                                                }
                                            }
                                        }

                                        if (temp.Count == 1)
                                        {
                                            artikel.WawiId = temp[0].Id;
                                            if (checkHinweis)
                                            {
                                                CheckHinweis(wawi, shop, artikel, shopSettings);
                                            }

                                            string articlename = GetName(temp[0].Id, wawi, shopSettings);
                                            if (articlename.HasContent() && !articlename.Equals("unknown"))
                                            {
                                                artikel.Name = articlename;
                                            }

                                            return;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }

                                // The prefix search is used only for names ending in '...'. Every
                                // '...' in the name is removed, not just the trailing one, and the
                                // rest is escaped and matched as a prefix, so 'Shirt Blau...'
                                // becomes LIKE N'Shirt Blau%'.
                                if (artikel.Name.EndsWith("..."))
                                {
                                    List<TArtikelBeschreibung> beschreibungenBecauseName = null;
                                    try
                                    {
                                        // The value is embedded in the SQL text itself, which is
                                        // why it passes through EscapeLikePattern first. The N
                                        // prefix makes the literal a Unicode string.
                                        beschreibungenBecauseName = wawi.Select<TArtikelBeschreibung>().WhereRaw(TArtikelBeschreibung.Columns.Name, $"LIKE N'{EscapeLikePattern(artikel.Name.Replace("...", string.Empty))}%'").Execute();
                                    }
                                    catch
                                    {
                                    }

                                    // Only a single prefix match maps the article, and this last
                                    // step has no activity filter. Several matches or none leave
                                    // the article unmapped.
                                    if (beschreibungenBecauseName != null && beschreibungenBecauseName.Count == 1)
                                    {
                                        Log.ReleaseVerbose("found article by name with ...");
                                        artikel.WawiId = beschreibungenBecauseName[0].Artikel;
                                        if (!artikel.Ean.HasContent(true))
                                        {
                                            try
                                            {
                                                var tArtikelFallback = wawi.Select<TArtikel>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                                                if (tArtikelFallback != null)
                                                {
                                                    ExceptionUtils.DoCatched(() =>
                                                    {
                                                        artikel.Ean = tArtikelFallback.Barcode;
                                                    }, false, Log.LogLevel.Wtf);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // Unlike the exact-name branch, this branch replaces the
                                        // shortened name with the full name from the database.
                                        string articlename = GetName(beschreibungenBecauseName[0].Artikel, wawi, shopSettings);
                                        if (articlename.HasContent() && !articlename.Equals("unknown"))
                                        {
                                            artikel.Name = articlename;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The article is already mapped, so there is no search. Only the name is
                    // refreshed, and the marketplace name and the database name are both logged
                    // for comparison.
                    string articlename = GetName(artikel.WawiId, wawi, shopSettings);
                    Log.ReleaseVerbose("artikelname from marketplace : {0}", artikel.Name);
                    Log.ReleaseVerbose("found artikelname from wawidb: {0}", articlename);

                    if (articlename.HasContent() && !articlename.Equals("unknown"))
                    {
                        artikel.Name = articlename;
                    }
                }

                // Reached by the already-mapped path and by the single-hit number, shop id, name
                // and name-prefix paths. It is also reached when nothing matched, and then
                // CheckHinweis returns without change because WawiId is not positive.
                if (checkHinweis)
                {
                    CheckHinweis(wawi, shop, artikel, shopSettings);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. LoadMapping still applies its raw-article reset
                // afterwards.
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Prepares text for a T-SQL LIKE literal. The wildcards % and _ and the bracket [ are
        /// wrapped in brackets so they match literally, and single quotes are doubled for the
        /// N'...' string. '[' is replaced first, because a later pass would also hit the brackets
        /// added for % and _. For example, 50%_a'b becomes 50[%][_]a''b.
        /// </summary>
        private static string EscapeLikePattern(string value)
        {
            return value
                .Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("_", "[_]")
                .Replace("'", "''");
        }

        /// <summary>
        /// Reads an article's description through TArtikelBeschreibung.GetComplete, passing
        /// ArticleDetailsFromShop converted to an int. An exception or a null result yields the
        /// string 'unknown', which every caller treats as having no name. Otherwise it returns the
        /// description's Name, and callers also check that with HasContent before using it.
        /// </summary>
        private static string GetName(long wawiId, DatabaseConnector wawi, ShopSettings shopSettings)
        {
            TArtikelBeschreibung beschreibung = null;

            try
            {
                beschreibung = TArtikelBeschreibung.GetComplete(wawi, new Artikel() { WawiId = wawiId }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), null);
            }
            catch
            {
            }

            if (beschreibung == null)
            {
                return "unknown";
            }

            return beschreibung.Name;
        }
    }
}
