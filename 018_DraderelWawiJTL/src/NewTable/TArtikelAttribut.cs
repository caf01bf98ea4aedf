/*
 * Reads and writes the links between articles and attributes stored in the tArtikelAttribut table,
 * one row per article, attribute and shop. AddAttribute goes through every link row of an article
 * and looks up the attribute definition, its name rows and its value rows. From these it fills the
 * article's attribute list, its own-field list or its condition entry. The GetAttributes and
 * GetAttributesByLanguage overloads collect pipe-separated marketplace parameters from
 * single-language attributes into dictionaries keyed by parameter name, and the second also keys
 * them by language. SetFunktionsAttributInWawiArticle and SetAttributInWawiArticle find or insert
 * a link row before they write a text value. Most database steps catch their exceptions and log
 * them as warnings, so a failing row is skipped and processing goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable {

    /// <summary>
    /// Row type for tArtikelAttribut. Values are reached by the integer positions in Columns, and
    /// the static helpers below build queries over these same positions.
    /// </summary>
    public sealed class TArtikelAttribut : WawiTable
    {
        /// <summary>
        /// Passes the Columns enum type to the WawiTable base constructor. RegisterColumns then
        /// binds each enum value to its database column name.
        /// </summary>
        public TArtikelAttribut() : base(typeof(Columns)) { }

        /// <summary>
        /// Value positions for this row. Each member needs a matching RegisterColumn call, or it
        /// has no column name to map to.
        /// </summary>
        public enum Columns : int
        {
            Id = 0,
            Artikel = 1,
            Attribut = 2,
            Shop = 3
        }

        /// <summary>
        /// Table name used by the generic Select and Insert calls for this row type.
        /// </summary>
        public override string TableName { get { return "tArtikelAttribut"; } }

        /// <summary>
        /// Reported as auto-incrementing. The inserts in this file set only Artikel, Attribut and
        /// Shop and never set Id.
        /// </summary>
        public override bool AutoIncrement { get { return true; } }

        /// <summary>
        /// Article key, read as Int32 from column kArtikel and written through the base indexer.
        /// The Set methods fill it with Convert.ToInt32 of the article's WawiId, so an id beyond
        /// the Int32 range throws there and the exception is logged.
        /// </summary>
        public int Artikel
        {
            get { return GetInt32((int)Columns.Artikel); }
            set { this[(int)Columns.Artikel] = value; }
        }

        /// <summary>
        /// Key of the attribute definition (kAttribut). AddAttribute and the GetAttributes
        /// overloads use it to load the matching TAttribut by its Id.
        /// </summary>
        public int Attribut
        {
            get { return GetInt32((int)Columns.Attribut); }
            set { this[(int)Columns.Attribut] = value; }
        }

        /// <summary>
        /// Shop key (kShop). In this file the value 0 marks the shop-independent link row that both
        /// Set methods fall back to or create.
        /// </summary>
        public int Shop
        {
            get { return GetInt32((int)Columns.Shop); }
            set { this[(int)Columns.Shop] = value; }
        }

        /// <summary>
        /// Binds every Columns position to its column name. Id maps to kArtikelAttribut, the key
        /// that the TArtikelAttributSprache lookups below filter on.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Id, "kArtikelAttribut");
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Attribut, "kAttribut");
            RegisterColumn((int)Columns.Shop, "kShop");
        }

        #region Statics

        /// <summary>
        /// Titles that must never land in ArtikelAttribute. The check lowercases and trims the
        /// title and then compares it exactly with these entries. In AddAttribute a match sends the
        /// value to FunktionsAttribute["zustand"] instead.
        /// </summary>
        private static readonly List<string> disallowedAttributes = new List<string>() { "zustand", "condition" };

        // ReSharper disable once InconsistentNaming

        #region void AddAttribute(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, List<Sprache> supportedLanguages, ShopSettings shopSettings)

        public static void AddAttribute(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, List<Sprache> supportedLanguages, ShopSettings shopSettings)
        {
            // Adds the attributes of one article, read from the database, to the article object. A
            // null article does nothing. Each link row of the article ends up in one of three
            // places, or is skipped: a multilingual non-free-field attribute goes to
            // ArtikelAttribute (or to the condition entry), and a free-field attribute goes to
            // EigeneFelder. Entries already on the article stay, and new ones are only appended.
            if (artikel != null)
            {
                // Any exception that escapes the inner try blocks ends the loop here. It is
                // logged, the remaining link rows are not processed, and the entries added so far
                // stay on the article.
                try
                {
                    // With no languages given, the standard language from TSpracheUsed.GetStandard
                    // is used. Only the local parameter is reassigned, so the caller's list is not
                    // changed.
                    if (supportedLanguages == null || supportedLanguages.Count == 0)
                    {
                        supportedLanguages = new List<Sprache>();
                        supportedLanguages.Add(TSpracheUsed.GetStandard(wawi));
                    }

                    // Loads the link rows of the article for every shop, not only for one shop.
                    var tArtikelAttribute = wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikel.WawiId).Execute();
                    foreach (var tArtikelAttribut in tArtikelAttribute)
                    {
                        // A link row whose attribute definition is missing is skipped.
                        var tAttribut = wawi.Select<TAttribut>().Where(TAttribut.Columns.Id, tArtikelAttribut.Attribut).ExecuteFirst();
                        if (tAttribut != null)
                        {
                            // Only attributes with IstFreifeld 0 and IstMehrsprachig 1 take this
                            // branch. Free fields go to the else-if below. Attributes that are
                            // neither free fields nor multilingual are ignored here; those are the
                            // ones the GetAttributes overloads read.
                            if (tAttribut.IstFreifeld == 0 && tAttribut.IstMehrsprachig == 1)
                            {
                                // With ArticleDetailsFromShop set to a shop key, the attribute is
                                // kept only if one of its TAttributShop rows names that shop. For
                                // example, with the setting 3, rows for shops 1 and 3 keep it,
                                // while a row for shop 1 alone skips it. A null result from the
                                // query leaves the filter out.
                                if (shopSettings.ArticleDetailsFromShop > 0)
                                {
                                    var attributShops = wawi.Select<TAttributShop>().Where(TAttributShop.Columns.Attribut, tAttribut.Id).Execute();
                                    if (attributShops != null)
                                    {
                                        // The loop keeps going after a match, but valid cannot
                                        // become false again, so the outcome is the same.
                                        bool valid = false;
                                        foreach (var attributShop in attributShops)
                                        {
                                            if (attributShop.Shop == shopSettings.ArticleDetailsFromShop)
                                            {
                                                valid = true;
                                            }
                                        }

                                        if (valid == false)
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // First name row of the attribute, taken without any language
                                // filter. Its Name decides which branch below applies and, in the
                                // plain branch, becomes the title.
                                TAttributSprache tAttributSprache = null;
                                try
                                {
                                    tAttributSprache = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).ExecuteFirst();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("TArtikelAttribut::AddAttribut step a");
                                    Log.Warning(e);
                                }

                                // Attributes without a readable name are skipped completely.
                                if (tAttributSprache != null && tAttributSprache.Name != null)
                                {
                                    var name = tAttributSprache.Name;
                                    string name_lower = name.ToLower();
                                    // A name that contains both "tab" and "inhalt" in any case
                                    // holds the content of a tab. Its title comes from a partner
                                    // attribute named "tabN name", so two link rows together make
                                    // one entry.
                                    if (name_lower.Contains("tab") && name_lower.Contains("inhalt"))
                                    {
                                        // Takes the first run of digits in the name, for example
                                        // "Tab2 Inhalt" gives "2". With no digits the result is
                                        // empty, so the search looks for "tab name", and
                                        // Convert.ToInt16 below fails and is logged as step f.
                                        string tab = Regex.Match(name, @"\d+").Value;

                                        // For "2" the partner name is "tab2 name". It is compared
                                        // ignoring case at the lookup below.
                                        string name_suche = "tab" + tab + " name";
                                        // Starts as an empty row object and is replaced by the
                                        // partner link row once that is found.
                                        TArtikelAttribut tArtikelAttributFound = new TArtikelAttribut();
                                        if (tArtikelAttribute != null)
                                        {
                                            try
                                            {
                                                // Queries the article's link rows again and compares
                                                // the first name row of each with name_suche,
                                                // ignoring case. The first match wins. An exception
                                                // during the search is swallowed without logging and
                                                // keeps whatever was found before it.
                                                foreach (var artikelAttribut in wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikel.WawiId).Execute())
                                                {
                                                    TAttributSprache us = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, artikelAttribut.Attribut).ExecuteFirst();
                                                    if (us != null && us.Name.Equals(name_suche, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        tArtikelAttributFound = artikelAttribut;
                                                        break;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }

                                        if (tArtikelAttributFound != null)
                                        {
                                            // The value is read from the current "inhalt" link row
                                            // and the title from the partner "name" row. Both
                                            // reads below must succeed before an entry is built.
                                            ArtikelAttribut artikelAttribut = new ArtikelAttribut();
                                            try
                                            {
                                                // First value row of the current link row, in any
                                                // language. It supplies Wert.
                                                TArtikelAttributSprache tAttributSpracheForValue = new TArtikelAttributSprache();
                                                try
                                                {
                                                    tAttributSpracheForValue = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step c");
                                                    Log.Warning(e);
                                                }

                                                // First value row of the partner link row. Its
                                                // WertVarchar becomes the title.
                                                TArtikelAttributSprache tAttributSpracheForName = new TArtikelAttributSprache();
                                                try
                                                {
                                                    tAttributSpracheForName = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttributFound.Id).ExecuteFirst();
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step d");
                                                    Log.Warning(e);
                                                }

                                                // If either query returned null, no entry is built
                                                // for this tab.
                                                if (tAttributSpracheForValue != null && tAttributSpracheForName != null)
                                                {
                                                    // ReSharper disable once AssignNullToNotNullAttribute
                                                    Dictionary<Sprache, string> werte = new Dictionary<Sprache, string>();
                                                    try
                                                    {
                                                        // For each supported language, FindByIso resolves
                                                        // the language and unresolved ones are dropped. The
                                                        // method then fetches the value row of this link row
                                                        // for that language's WawiId and drops languages
                                                        // that have none. The keys are the resolved
                                                        // languages and the values are the WertVarchar
                                                        // texts. Because ToDictionary throws on a duplicate
                                                        // key, two inputs that resolve to the same language
                                                        // are logged as step e, and werte stays empty.
                                                        werte = supportedLanguages.Select(s => TSpracheUsed.FindByIso(wawi, s)).Where(s => s != null).Select(s => new { Sprache = s, ArtikelAttributSprache = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).Where(TArtikelAttributSprache.Columns.Sprache, s.WawiId).ExecuteFirst() }).Where(t => t.ArtikelAttributSprache != null).ToDictionary(t => t.Sprache, t => t.ArtikelAttributSprache.WertVarchar);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning("TArtikelAttribut::AddAttribute step e");
                                                        Log.Warning(e);
                                                    }

                                                    if (werte != null)
                                                    {
                                                        try
                                                        {
                                                            // WawiId is the id of the attribute definition, not
                                                            // of the link row. For a boolean field Wert is
                                                            // "True" only when WertInt equals 1, and any other
                                                            // number gives "False". Tab is the parsed digit
                                                            // string, so "2" gives 2. Digits beyond the Int16
                                                            // range make the conversion throw, and that is
                                                            // logged as step f.
                                                            ArtikelAttribut _artikelAttribut = new ArtikelAttribut
                                                            {
                                                                WawiId = tAttribut.Id,
                                                                Titel = tAttributSpracheForName.WertVarchar,
                                                                Wert = tAttribut.FeldTyp == (int)FeldTyp.FT_BOOL ? (tAttributSpracheForValue.WertInt == 1).ToString() : tAttributSpracheForValue.WertVarchar,
                                                                Werte = werte,
                                                                Tab = Convert.ToInt16(tab)
                                                            };
                                                            artikelAttribut = _artikelAttribut;
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Warning("TArtikelAttribut::AddAttribute step f");
                                                            Log.Warning(e);
                                                        }

                                                        // The entry is kept only with a non-empty title, a
                                                        // non-empty value and a positive tab number, so a
                                                        // "tab0 inhalt" attribute is dropped.
                                                        if (TextUtils.HasContent(artikelAttribut.Titel) && TextUtils.HasContent(artikelAttribut.Wert) && artikelAttribut.Tab > 0)
                                                        {
                                                            if (!disallowedAttributes.Any(disallowedAttribut => disallowedAttribut.Equals(artikelAttribut.Titel.ToLower().Trim())))
                                                            {
                                                                if (artikel.ArtikelAttribute == null)
                                                                {
                                                                    artikel.ArtikelAttribute = new List<ArtikelAttribut>();
                                                                }
                                                                // Adds the entry unless an existing one has the same
                                                                // Titel and the same Wert, both compared
                                                                // case-sensitively. The same title with a different
                                                                // value is kept as a second entry.
                                                                if (artikel.ArtikelAttribute.All(attribut => !attribut.Titel.Equals(artikelAttribut.Titel) || !attribut.Wert.Equals(artikelAttribut.Wert)))
                                                                {
                                                                    artikel.ArtikelAttribute.Add(artikelAttribut);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                try
                                                                {
                                                                    // Both disallowed titles end up under the single key
                                                                    // "zustand". If several link rows match, the last
                                                                    // one processed overwrites the value.
                                                                    if (artikelAttribut.Titel.ToLower().Trim().Equals("zustand") || artikelAttribut.Titel.ToLower().Trim().Equals("condition"))
                                                                    {
                                                                        if (artikel.FunktionsAttribute == null)
                                                                        {
                                                                            artikel.FunktionsAttribute = new Dictionary<string, string>();
                                                                        }
                                                                        artikel.FunktionsAttribute["zustand"] = artikelAttribut.Wert;
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    Log.Warning(e);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning("TArtikelAttribut::AddAttribute step g");
                                                Log.Warning(e);
                                            }
                                        }
                                    }
                                    else if (!name_lower.Contains("tab") && !name_lower.Contains("ampel_text_") && !name_lower.Contains("meta_"))
                                    {
                                        TArtikelAttributSprache tAttributSpracheForValue = new TArtikelAttributSprache();
                                        try
                                        {
                                            // First value row of the link row, in any language. It
                                            // supplies Wert, while werte holds the per-language
                                            // texts.
                                            tAttributSpracheForValue = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning("TArtikelAttribut::AddAttribute step h");
                                            Log.Warning(e);
                                        }

                                        if (tAttributSpracheForValue != null)
                                        {
                                            try
                                            {
                                                Dictionary<Sprache, string> werte = new Dictionary<Sprache, string>();
                                                try
                                                {
                                                    // As in the tab branch, each language is looked up
                                                    // by its own WawiId. Languages without a value row
                                                    // are dropped instead of failing the whole map.
                                                    werte = supportedLanguages.Select(s => TSpracheUsed.FindByIso(wawi, s)).Where(s => s != null).Select(s => new { Sprache = s, ArtikelAttributSprache = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).Where(TArtikelAttributSprache.Columns.Sprache, s.WawiId).ExecuteFirst() }).Where(t => t.ArtikelAttributSprache != null).ToDictionary(t => t.Sprache, t => t.ArtikelAttributSprache.WertVarchar);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step i");
                                                    Log.Warning(e);
                                                }

                                                Dictionary<Sprache, string> titels = new Dictionary<Sprache, string>();
                                                try
                                                {
                                                    // Builds the per-language titles in the same way as
                                                    // werte, but from the TAttributSprache name rows of
                                                    // the attribute definition. Languages without a name
                                                    // row are dropped, and a duplicate key is logged as
                                                    // step e #2 and leaves titels empty.
                                                    titels = supportedLanguages.Select(s => TSpracheUsed.FindByIso(wawi, s)).Where(s => s != null).Select(s => new { Sprache = s, Attribut = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).Where(TAttributSprache.Columns.Sprache, s.WawiId).ExecuteFirst() }).Where(t => t.Attribut != null).ToDictionary(t => t.Sprache, t => t.Attribut.Name);

                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step e #2");
                                                    Log.Warning(e);
                                                }

                                                ArtikelAttribut artikelAttribut = new ArtikelAttribut();
                                                try
                                                {
                                                    // Titel is the name row read before branching, not a
                                                    // language-specific one. No Tab is set, so these
                                                    // entries keep the default of that property.
                                                    ArtikelAttribut _artikelAttribut = new ArtikelAttribut
                                                    {
                                                        WawiId = tAttribut.Id,
                                                        Titel = tAttributSprache.Name,
                                                        Wert = tAttribut.FeldTyp == (int)FeldTyp.FT_BOOL ? (tAttributSpracheForValue.WertInt == 1).ToString() : tAttributSpracheForValue.WertVarchar,
                                                        Werte = werte,
                                                        Titels = titels
                                                    };
                                                    artikelAttribut = _artikelAttribut;
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step j");
                                                    Log.Warning(e);
                                                }

                                                // Unlike the tab branch, there is no tab-number
                                                // condition here. A title and a value with content
                                                // are enough.
                                                if (TextUtils.HasContent(artikelAttribut.Titel) && TextUtils.HasContent(artikelAttribut.Wert))
                                                {
                                                    if (!disallowedAttributes.Any(disallowedAttribut => disallowedAttribut.Equals(artikelAttribut.Titel.ToLower().Trim())))
                                                    {
                                                        if (artikel.ArtikelAttribute == null)
                                                        {
                                                            artikel.ArtikelAttribute = new List<ArtikelAttribut>();
                                                        }
                                                        // The same check on title and value against earlier
                                                        // entries as in the tab branch, so the two branches
                                                        // also skip duplicates of each other.
                                                        if (artikel.ArtikelAttribute.All(attribut => !attribut.Titel.Equals(artikelAttribut.Titel) || !attribut.Wert.Equals(artikelAttribut.Wert)))
                                                        {
                                                            artikel.ArtikelAttribute.Add(artikelAttribut);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        try
                                                        {
                                                            // Disallowed titles are stored as the condition
                                                            // instead.
                                                            if (artikelAttribut.Titel.ToLower().Trim().Equals("zustand") || artikelAttribut.Titel.ToLower().Trim().Equals("condition"))
                                                            {
                                                                if (artikel.FunktionsAttribute == null)
                                                                {
                                                                    artikel.FunktionsAttribute = new Dictionary<string, string>();
                                                                }
                                                                // Overwrites any condition set earlier, whether by
                                                                // the tab branch or by an earlier link row.
                                                                artikel.FunktionsAttribute["zustand"] = artikelAttribut.Wert;
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Warning(e);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (tAttribut.IstFreifeld == 1)
                            {
                                // Free fields are handled separately and go to EigeneFelder. Their
                                // name is read from the first name row, as in the multilingual
                                // branch.
                                TAttributSprache tAttributSprache = null;
                                try
                                {
                                    tAttributSprache = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).ExecuteFirst();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("TArtikelAttribut::AddAttribut step a");
                                    Log.Warning(e);
                                }

                                if (tAttributSprache != null && tAttributSprache.Name != null)
                                {
                                    var name_lower = tAttributSprache.Name.ToLower();
                                    // Besides the tab, "ampel_text_" and "meta_" markers, free
                                    // fields whose name contains "name" are skipped too.
                                    if (!name_lower.Contains("tab") && !name_lower.Contains("name") && !name_lower.Contains("ampel_text_") && !name_lower.Contains("meta_"))
                                    {
                                        TArtikelAttributSprache tAttributSpracheForValue = new TArtikelAttributSprache();
                                        try
                                        {
                                            // Prefers a value row whose WertVarchar is neither
                                            // null nor empty. For example, if one language row is
                                            // empty and another holds "x", the row with "x" is
                                            // used.
                                            tAttributSpracheForValue = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "is not null").WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "!= ''").ExecuteFirst();
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning("TArtikelAttribut::AddAttribute step h");
                                            Log.Warning(e);
                                        }

                                        // If no row has text, the method falls back to the first
                                        // value row of any kind, so numeric or boolean values
                                        // stored without text are still found.
                                        if (tAttributSpracheForValue == null)
                                        {
                                            try
                                            {
                                                tAttributSpracheForValue = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning("TArtikelAttribut::AddAttribute step h");
                                                Log.Warning(e);
                                            }
                                        }

                                        if (tAttributSpracheForValue != null)
                                        {
                                            try
                                            {
                                                ArtikelAttribut artikelAttribut = new ArtikelAttribut();
                                                try
                                                {
                                                    // Free fields get an empty per-language map and no
                                                    // Titels.
                                                    ArtikelAttribut _artikelAttribut = new ArtikelAttribut
                                                    {
                                                        WawiId = tAttribut.Id,
                                                        Titel = tAttributSprache.Name,
                                                        Wert = tAttribut.FeldTyp == (int)FeldTyp.FT_BOOL ? (tAttributSpracheForValue.WertInt == 1).ToString() : tAttributSpracheForValue.WertVarchar,
                                                        Werte = new Dictionary<Sprache, string>()
                                                    };
                                                    artikelAttribut = _artikelAttribut;
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning("TArtikelAttribut::AddAttribute step j");
                                                    Log.Warning(e);
                                                }

                                                // Free fields are not checked against
                                                // disallowedAttributes, so a free field titled
                                                // "zustand" stays an own field.
                                                if (TextUtils.HasContent(artikelAttribut.Titel) && TextUtils.HasContent(artikelAttribut.Wert))
                                                {
                                                    if (artikel.EigeneFelder == null)
                                                    {
                                                        artikel.EigeneFelder = new List<ArtikelAttribut>();
                                                    }
                                                    // The same check on title and value as for
                                                    // ArtikelAttribute, applied to the EigeneFelder
                                                    // list.
                                                    if (artikel.EigeneFelder.All(attribut => !attribut.Titel.Equals(artikelAttribut.Titel) || !attribut.Wert.Equals(artikelAttribut.Wert)))
                                                    {
                                                        artikel.EigeneFelder.Add(artikelAttribut);
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        #endregion

        #region Dictionary<string, string> GetAttributes(DatabaseConnector wawi, Marketplaces marketplace, long artikelId)

        /// <summary>
        /// Maps a marketplace enum value to the text keys used in attribute names. Three
        /// marketplaces are each read under two fixed names. The results are merged, and the first
        /// name wins on a clash: for {a:1} and {a:2, b:3} the result is {a:1, b:3}.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(DatabaseConnector wawi, Marketplaces marketplace, long artikelId)
        {
            if (marketplace == Marketplaces.ofertero)
            {
                // The entries from the first name form the base dictionary, and only keys it lacks
                // are added from the second.
                Dictionary<string, string> dic = GetAttributes(wawi, "MeinPaket", artikelId);
                foreach (var kvp in GetAttributes(wawi, "AllYouNeed", artikelId))
                {
                    if (!dic.ContainsKey(kvp.Key))
                    {
                        dic.Add(kvp.Key, kvp.Value);
                    }
                }
                return dic;
            }


            if (marketplace == Marketplaces.billiger)
            {
                // Same merge order as above: the first name's values are kept on a clash.
                Dictionary<string, string> dic = GetAttributes(wawi, "Rakuten", artikelId);
                foreach (var kvp in GetAttributes(wawi, "Tradoria", artikelId))
                {
                    if (!dic.ContainsKey(kvp.Key))
                    {
                        dic.Add(kvp.Key, kvp.Value);
                    }
                }
                return dic;
            }

            if (marketplace == Marketplaces.web_basierend)
            {
                // Same merge order: the second name only fills in missing keys.
                Dictionary<string, string> dic = GetAttributes(wawi, "Hitmeister", artikelId);
                foreach (var kvp in GetAttributes(wawi, "Real", artikelId))
                {
                    if (!dic.ContainsKey(kvp.Key))
                    {
                        dic.Add(kvp.Key, kvp.Value);
                    }
                }
                return dic;
            }

            // Every other marketplace uses its enum name as text. The string overload lowercases
            // both sides before comparing, so the case of the name does not matter.
            return GetAttributes(wawi, marketplace.ToString(), artikelId);
        }

        #endregion

        #region Dictionary<Sprache, Dictionary<string, string>> GetAttributesByLanguage(DatabaseConnector wawi, Marketplaces marketplace, long artikelId)

        /// <summary>
        /// Per-language form of the enum overload. The languages of the second source are added
        /// when they are missing, and inside each language the first source's value wins for a key
        /// found in both.
        /// </summary>
        public static Dictionary<Sprache, Dictionary<string, string>> GetAttributesByLanguage(DatabaseConnector wawi, Marketplaces marketplace, long artikelId)
        {
            if (marketplace == Marketplaces.ofertero)
            {
                // Base result from the first name. The loop below adds the second name's languages
                // and keys.
                Dictionary<Sprache, Dictionary<string, string>> dic = GetAttributesByLanguage(wawi, "MeinPaket", artikelId);
                foreach (var keyValuePair in GetAttributesByLanguage(wawi, "AllYouNeed", artikelId))
                {
                    Sprache sprache = keyValuePair.Key;
                    // A language found only in the second source gets a new, empty inner
                    // dictionary before its keys are copied.
                    if (!dic.ContainsKey(sprache))
                    {
                        dic.Add(sprache, new Dictionary<string, string>());
                    }

                    foreach (var kvp in keyValuePair.Value)
                    {
                        if (!dic[sprache].ContainsKey(kvp.Key))
                        {
                            dic[sprache].Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return dic;
            }


            if (marketplace == Marketplaces.billiger)
            {
                // Same merge as above: per language, the keys of the first source are not
                // overwritten.
                Dictionary<Sprache, Dictionary<string, string>> dic = GetAttributesByLanguage(wawi, "Rakuten", artikelId);
                foreach (var keyValuePair in GetAttributesByLanguage(wawi, "Tradoria", artikelId))
                {
                    Sprache sprache = keyValuePair.Key;
                    if (!dic.ContainsKey(sprache))
                    {
                        dic.Add(sprache, new Dictionary<string, string>());
                    }

                    foreach (var kvp in keyValuePair.Value)
                    {
                        if (!dic[sprache].ContainsKey(kvp.Key))
                        {
                            dic[sprache].Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return dic;
            }

            if (marketplace == Marketplaces.web_basierend)
            {
                // Same merge as above: per language, the keys of the first source are not
                // overwritten.
                Dictionary<Sprache, Dictionary<string, string>> dic = GetAttributesByLanguage(wawi, "Hitmeister", artikelId);
                foreach (var keyValuePair in GetAttributesByLanguage(wawi, "Real", artikelId))
                {
                    Sprache sprache = keyValuePair.Key;
                    if (!dic.ContainsKey(sprache))
                    {
                        dic.Add(sprache, new Dictionary<string, string>());
                    }

                    foreach (var kvp in keyValuePair.Value)
                    {
                        if (!dic[sprache].ContainsKey(kvp.Key))
                        {
                            dic[sprache].Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                return dic;
            }

            // Every other marketplace is looked up by its enum name, compared in lower case by the
            // string overload.
            return GetAttributesByLanguage(wawi, marketplace.ToString(), artikelId);
        }

        #endregion

        #region void SetFunktionsAttributInWawiArticle(DatabaseConnector wawi, Common.Interface.WawiShop wawiShop, Artikel artikel, string marketplaceName, string attributName, string beschreibung, string wert, string gruppe = "unicorn 2")

        /// <summary>
        /// Stores one function attribute value for an article. The attribute is named from the
        /// marketplace and parameter with all spaces removed: "My Shop" and "Lead Time" give
        /// "unicorn|MyShop|LeadTime", the three-part form that GetAttributes parses. The value is
        /// then written to the shop-independent link row. Any failure, including a null name, is
        /// logged and not rethrown.
        /// </summary>
        public static void SetFunktionsAttributInWawiArticle(DatabaseConnector wawi, Common.Interface.WawiShop wawiShop, Artikel artikel, string marketplaceName, string attributName, string beschreibung, string wert, string gruppe = "unicorn 2")
        {
            try
            {
                string attributNameShort = string.Format("unicorn|{0}|{1}", marketplaceName.Replace(" ", string.Empty), attributName.Replace(" ", string.Empty));

                // The attribute definition is created by name and group, and then read back by the
                // same group and name. A null read-back skips the write.
                TAttribut.CreateNewWawiFunktionsAttribute(wawi, wawiShop, attributNameShort, beschreibung, wert, gruppe);
                TAttribut attribut = TAttribut.GetAttribut(wawi, gruppe, attributNameShort);
                if (attribut != null)
                {
                    // Only the shop-independent link row (Shop 0) is used here, never a
                    // shop-specific one.
                    TArtikelAttribut tArtikelAttribut = wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.Attribut, attribut.Id).Where(Columns.Shop, 0).ExecuteFirst();
                    if (tArtikelAttribut == null)
                    {
                        // Artikel - Attribut nicht gefunden, da neu erzeugen...
                        tArtikelAttribut = new TArtikelAttribut { Artikel = Convert.ToInt32(artikel.WawiId), Attribut = Convert.ToInt32(attribut.Id), Shop = 0 };
                        wawi.Insert(tArtikelAttribut);
                    }

                    // Writes the value under language id 0 and allows an update, so an existing
                    // text is replaced.
                    TArtikelAttributSprache.InsertOrUpdateArtikelAttributText(wawi, tArtikelAttribut, 0, wert, true);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        #endregion

        #region void SetAttributInWawiArticle(DatabaseConnector wawi, Common.Interface.WawiShop wawiShop, Artikel artikel, ArtikelAttribut artikelAttribut, string text, Sprache sprache, bool allowUpdate, ArtikelAttributType artikelAttributTye)

        /// <summary>
        /// Writes one attribute text for an article in one language. It prefers the link row for
        /// the given shop, then the shop-independent row, and inserts a Shop 0 row if neither
        /// exists. A language that FindByIso cannot resolve makes the WawiId access throw, and the
        /// exception is logged.
        /// </summary>
        public static void SetAttributInWawiArticle(DatabaseConnector wawi, Common.Interface.WawiShop wawiShop, Artikel artikel, ArtikelAttribut artikelAttribut, string text, Sprache sprache, bool allowUpdate = false, ArtikelAttributType artikelAttributTye = ArtikelAttributType.Wert)
        {
            try
            {
                TArtikelAttribut tArtikelAttribut = wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.Attribut, artikelAttribut.WawiId).Where(Columns.Shop, wawiShop.WawiId).ExecuteFirst();
                if (tArtikelAttribut == null)
                {
                    // Fallback to the shop-independent row. A new row is only ever created with
                    // Shop 0, never for the given shop.
                    tArtikelAttribut = wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.Attribut, artikelAttribut.WawiId).Where(Columns.Shop, 0).ExecuteFirst();
                    if (tArtikelAttribut == null)
                    {
                        // Artikel - Attribut nicht gefunden, da neu erzeugen...
                        tArtikelAttribut = new TArtikelAttribut { Artikel = Convert.ToInt32(artikel.WawiId), Attribut = Convert.ToInt32(artikelAttribut.WawiId), Shop = 0 };
                        wawi.Insert(tArtikelAttribut);
                    }
                }

                // Replaces the given language with the resolved one, whose WawiId is the key that
                // the text rows use.
                sprache = TSpracheUsed.FindByIso(wawi, sprache);

                // For Wert, the text belongs to the article's link row. Otherwise it is written
                // against the attribute id through TAttributSprache, and the link row found above
                // is not used.
                if(artikelAttributTye == ArtikelAttributType.Wert)
                    TArtikelAttributSprache.InsertOrUpdateArtikelAttributText(wawi, tArtikelAttribut, Convert.ToInt32(sprache.WawiId), text, allowUpdate);
                else
                {
                    // A temporary TAttribut that carries only the id, as the TAttributSprache
                    // helper expects an attribute object.
                    var artikelAttributTemp = new TAttribut {Id = artikelAttribut.WawiId};
                    TAttributSprache.InsertOrUpdateArtikelAttributText(wawi, artikelAttributTemp, Convert.ToInt32(sprache.WawiId), text, allowUpdate);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        #endregion

        #region Dictionary<string, string> GetAttributes(DatabaseConnector wawi, string marketplace, long artikelId)

        /// <summary>
        /// Collects the marketplace parameters of an article from its single-language attributes.
        /// The result maps lowercased parameter names to value texts. Two passes run for each link
        /// row: one over names that contain a toSet word, and one over attributes whose group is
        /// one of three accepted prefixes. The second pass runs later and may overwrite keys from
        /// the first. With no link rows the result is empty.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(DatabaseConnector wawi, string marketplace, long artikelId)
        {
            List<string> toSet = new List<string>() { "unicorn", "bildname", "keine preissuchmaschinen", "unverkaeuflich", "unverkäuflich", "processingtime", "supplytime", "suchbegriffe", "Suchbegriffe", "fsk 18", "erscheinungsdatum", "fsk", "usk" };

            // Liste aller Attribute des Artikels in der Wawi
            Dictionary<string, string> wawiArticleAttributes = new Dictionary<string, string>();

            // Attribute durchgehen
            foreach (var tArtikelAttribut in wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikelId).Execute())
            {
                // Nach aktuellem Attribut suchen
                var tAttribut = wawi.Select<TAttribut>().Where(TAttribut.Columns.Id, tArtikelAttribut.Attribut).ExecuteFirst();
                // Multilingual attributes are left to AddAttribute. Here only attributes with
                // IstMehrsprachig 0 are read.
                if (tAttribut != null && tAttribut.IstMehrsprachig == 0)
                {
                    // Attribut wurde gefunden

                    // Nach Sprache suchen
                    var tAttributSprache = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).ExecuteFirst();
                    // The name filter lowercases the attribute name and checks whether it contains
                    // any toSet entry. A name such as "unicorn|x|y" matches through the first
                    // entry, "fsk 18" matches through "fsk".
                    if (tAttributSprache != null && tAttributSprache.Name != null)
                    {
                        // Sprache wurde gefunden

                        if (toSet.Exists(name => tAttributSprache.Name.ToLower().Contains(name)))
                        {
                            // Nach Wert des Attributes suchen
                            TArtikelAttributSprache wert = null;
                            try
                            {
                                // Prefers a value row with non-empty text and falls back to any
                                // value row, as in the free-field branch of AddAttribute.
                                wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "is not null").WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "!= ''").ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning("TArtikelAttribut::AddAttribute step h");
                                Log.Warning(e);
                            }

                            if (wert == null)
                            {
                                try
                                {
                                    wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("TArtikelAttribut::AddAttribute step h2");
                                    Log.Warning(e);
                                }
                            }
                            

                            if (wert != null)
                            {
                                // Wert wurde gefunden

                                // TAttributeSprache gibt Attributname gefunden (durch | getrennt)
                                // z.B. "unicorn|hood|nan_schnellversand_de"
                                string marketplaceAttributeName = tAttributSprache.Name.ToLower().Trim();
                                string marketplaceAttributeValue = string.Empty;
                                // Turns the value into text by field type. For a boolean, any
                                // non-zero WertInt gives "True", so 2 becomes "True" here, while
                                // the group pass below compares with 1. Decimals and dates use the
                                // current culture's format, and a missing date gives the current
                                // time.
                                switch (tAttribut.FeldTyp)
                                {
                                    case (int)FeldTyp.FT_TEXT:
                                    case (int)FeldTyp.FT_AUSWAHL:
                                    case (int)FeldTyp.FT_MEHRFACHAUSWAHL:
                                    case (int)FeldTyp.FT_SONDERPREIS:
                                    case (int)FeldTyp.FT_NUMMERNKREIS:
                                    case (int)FeldTyp.FT_NUMMERNKREIS_OHNE_MEHRSPRACHIGKEIT:
                                    case (int)FeldTyp.FT_SELECTEDMANUFACTURER:
                                        marketplaceAttributeValue = wert.WertVarchar;
                                        break;
                                    case (int)FeldTyp.FT_NUMMER:
                                        marketplaceAttributeValue = wert.WertInt.ToString();
                                        break;
                                    case (int)FeldTyp.FT_BOOL:
                                        marketplaceAttributeValue = Convert.ToBoolean(wert.WertInt).ToString();
                                        break;
                                    case (int)FeldTyp.FT_DECIMAL:
                                    case (int)FeldTyp.FT_WAEHRUNG:
                                        marketplaceAttributeValue = wert.WertDecimal.ToString();
                                        break;
                                    case (int)FeldTyp.FT_DATUM:
                                        marketplaceAttributeValue = (wert.WertDateTime ?? DateTime.Now).ToString();
                                        break;
                                    default:
                                        marketplaceAttributeValue = wert.WertVarchar;
                                        break;
                                }

                                // Attributnamen überprüfen (auf Trennzeichen)
                                if (marketplaceAttributeName.Contains("|"))
                                {
                                    // Trennzeichen gefunden...
                                    string[] splits = marketplaceAttributeName.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                    // die richtige Anzahl an Teilen in der Attribut-Angabe?
                                    if (splits.Length == 3)
                                    {
                                        // Only the three-part form "prefix|marketplace|parameter"
                                        // is used, with prefix unicorn, draderel or "unicorn 2".
                                        // Pipe names with another number of parts are ignored.
                                        string prefix = splits[0].Trim().ToLower();
                                        // A first part that is not one of the three accepted
                                        // prefixes drops the entry, even though the name passed
                                        // the toSet filter.
                                        if (prefix.Equals("unicorn") || prefix.Equals("draderel") || prefix.Equals("unicorn 2"))
                                        {
                                            string compareTo = splits[1].Trim().ToLower();
                                            string marketplaceAttributeNameStripped = splits[2].Trim().ToLower();
                                            // A parameter for this marketplace, or for "all" or
                                            // "alle", is stored under its bare name. For example,
                                            // with marketplace "ShopX", "unicorn|shopx|lieferzeit"
                                            // gives key "lieferzeit". A later link row with the
                                            // same parameter overwrites the value.
                                            if (compareTo.Equals(marketplace.ToLower()) || compareTo.Equals("all") || compareTo.Equals("alle"))
                                            {
                                                wawiArticleAttributes[marketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                            }
                                            // Catalogue-data parameters keep all three parts as
                                            // the key, so they can be told apart from marketplace
                                            // parameters with the same bare name.
                                            if (compareTo.Equals("katalogdaten"))
                                            {
                                                string otherMarketplaceAttributeNameStripped = string.Format("{0}|{1}|{2}", prefix, compareTo, marketplaceAttributeNameStripped);
                                                wawiArticleAttributes[otherMarketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                            }
                                        }
                                    }

                                    // hier geht es ausschließlich um einzelne Marktplätze, sonst landen die Parameter im falschen Setup
                                    // wenn Marketplace "billiger.de" ist, dann will keiner "Hood.de" sehen...

                                    // schauen, ob es 3 Einträge sind: unicorn|marketplace|parameter
                                    
                                    // wenn gefunden, dann im wawiArticleAttributes setzen
                                }
                                else
                                {
                                    // nichts besonderes, einfach rein mit den Attributen...
                                    wawiArticleAttributes[marketplaceAttributeName] = marketplaceAttributeValue;
                                }
                            }
                        }
                    }

                    // Alternativ auch gehen, wenn der Gruppen-Name des Attributs "unicorn" ist.
                    string quelle = (tAttribut.GruppeName ?? string.Empty).Trim().ToLower();
                    // The second pass takes attributes whose group name (trimmed, any case) is one
                    // of three accepted prefixes, with or without the toSet filter. Here the name
                    // carries no prefix and has the form "marketplace|parameter".
                    if ((quelle.Equals("unicorn") || quelle.Equals("draderel") || quelle.Equals("unicorn 2")) && tAttributSprache != null && tAttributSprache.Name != null)
                    {
                        // Wert holen...
                        TArtikelAttributSprache wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                        if (wert != null)
                        {
                            // Wert wurde gefunden

                            // TAttributeSprache gibt Attributname gefunden (durch | getrennt)
                            // z.B. "hood|nan_schnellversand_de"
                            string marketplaceAttributeName = tAttributSprache.Name.ToLower().Trim();
                            // Only boolean fields are converted here, and "True" only when WertInt
                            // equals 1. Every other type uses WertVarchar as it is.
                            string marketplaceAttributeValue = tAttribut.FeldTyp == (int)FeldTyp.FT_BOOL ? (wert.WertInt == 1).ToString() : wert.WertVarchar;

                            // Attributnamen überprüfen (auf Trennzeichen)
                            if (marketplaceAttributeName.Contains("|"))
                            {
                                // Trennzeichen gefunden...
                                string[] splits = marketplaceAttributeName.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                // die richtige Anzahl an Teilen in der Attribut-Angabe?
                                if (splits.Length == 2)
                                {
                                    // Two-part names only. Names with any other number of parts
                                    // are ignored in this pass.
                                    string compareTo = splits[0].Trim().ToLower();
                                    string marketplaceAttributeNameStripped = splits[1].Trim().ToLower();
                                    // The same marketplace, "all" and "alle" match as in the first
                                    // pass. A match overwrites a key from the first pass that has
                                    // the same bare name.
                                    if (compareTo.Equals(marketplace.ToLower()) || compareTo.Equals("all") || compareTo.Equals("alle"))
                                    {
                                        wawiArticleAttributes[marketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                    }
                                    if (compareTo.Equals("katalogdaten"))
                                    {
                                        // The catalogue-data key always gets the first accepted
                                        // prefix, whichever of the three group names the attribute
                                        // has.
                                        string otherMarketplaceAttributeNameStripped = string.Format("{0}|{1}|{2}", "unicorn", compareTo, marketplaceAttributeNameStripped);
                                        wawiArticleAttributes[otherMarketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                    }
                                }
                            }
                            else
                            {
                                // nichts besonderes, einfach rein mit den Attributen...
                                wawiArticleAttributes[marketplaceAttributeName] = marketplaceAttributeValue;
                            }
                        }
                    }
                }
            }
            // Parameter names are lowercased keys, and each value is the last one stored under
            // that key.
            return wawiArticleAttributes;
        }

        /// <summary>
        /// Per-language counterpart of GetAttributes. Prefixed names carry a language part: four
        /// parts in the toSet pass and three in the group pass. The language text is resolved with
        /// Sprache.Find, and unknown languages are dropped. Names without a pipe are not stored
        /// here.
        /// </summary>
        public static Dictionary<Sprache, Dictionary<string, string>> GetAttributesByLanguage(DatabaseConnector wawi, string marketplace, long artikelId)
        {
            // Attribute mit folgenden Namen übernehmen
            List<string> toSet = new List<string>() { "unicorn", "bildname", "keine preissuchmaschinen", "unverkaeuflich", "unverkäuflich", "processingtime", "supplytime", "suchbegriffe", "Suchbegriffe", "fsk 18", "erscheinungsdatum", "fsk", "usk" };

            // hashmap, in der per Sprache die Marktplatzattribute aufgelistet werden
            Dictionary<Sprache, Dictionary<string, string>> wawiArticleAttributes = new Dictionary<Sprache, Dictionary<string, string>>();

            // Attribute durchgehen
            foreach (var tArtikelAttribut in wawi.Select<TArtikelAttribut>().Where(Columns.Artikel, artikelId).Execute())
            {
                // Nach aktuellem Attribut suchen
                var tAttribut = wawi.Select<TAttribut>().Where(TAttribut.Columns.Id, tArtikelAttribut.Attribut).ExecuteFirst();
                // As in GetAttributes, only single-language attributes are read, since the
                // language comes from the name and not from the value rows.
                if (tAttribut != null && tAttribut.IstMehrsprachig == 0)
                {
                    // Attribut wurde gefunden

                    // Nach Sprache suchen
                    var tAttributSprache = wawi.Select<TAttributSprache>().Where(TAttributSprache.Columns.Attribut, tAttribut.Id).ExecuteFirst();
                    if (tAttributSprache != null && tAttributSprache.Name != null)
                    {
                        // Sprache wurde gefunden

                        if (toSet.Exists(name => tAttributSprache.Name.ToLower().Contains(name)))
                        {
                            // Nach Wert des Attributes suchen
                            TArtikelAttributSprache wert = null;
                            try
                            {
                                // Same preference as in GetAttributes: a value row with text
                                // first, and then any value row.
                                wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "is not null").WhereRaw(TArtikelAttributSprache.Columns.WertVarchar, "!= ''").ExecuteFirst();
                            }
                            catch (Exception e)
                            {
                                Log.Warning("TArtikelAttribut::AddAttribute step h");
                                Log.Warning(e);
                            }

                            if (wert == null)
                            {
                                try
                                {
                                    wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("TArtikelAttribut::AddAttribute step h2");
                                    Log.Warning(e);
                                }
                            }

                            if (wert != null)
                            {
                                // Wert wurde gefunden

                                // TAttributeSprache gibt Attributname gefunden (durch | getrennt)
                                // z.B. "unicorn|hood|de|nan_schnellversand_de"
                                string marketplaceAttributeName = tAttributSprache.Name.ToLower().Trim();
                                string marketplaceAttributeValue = string.Empty;
                                // The same text conversion by field type as in GetAttributes,
                                // including "True" for any non-zero boolean value.
                                switch (tAttribut.FeldTyp)
                                {
                                    case (int)FeldTyp.FT_TEXT:
                                    case (int)FeldTyp.FT_AUSWAHL:
                                    case (int)FeldTyp.FT_MEHRFACHAUSWAHL:
                                    case (int)FeldTyp.FT_SONDERPREIS:
                                    case (int)FeldTyp.FT_NUMMERNKREIS:
                                    case (int)FeldTyp.FT_NUMMERNKREIS_OHNE_MEHRSPRACHIGKEIT:
                                    case (int)FeldTyp.FT_SELECTEDMANUFACTURER:
                                        marketplaceAttributeValue = wert.WertVarchar;
                                        break;
                                    case (int)FeldTyp.FT_NUMMER:
                                        marketplaceAttributeValue = wert.WertInt.ToString();
                                        break;
                                    case (int)FeldTyp.FT_BOOL:
                                        marketplaceAttributeValue = Convert.ToBoolean(wert.WertInt).ToString();
                                        break;
                                    case (int)FeldTyp.FT_DECIMAL:
                                    case (int)FeldTyp.FT_WAEHRUNG:
                                        marketplaceAttributeValue = wert.WertDecimal.ToString();
                                        break;
                                    case (int)FeldTyp.FT_DATUM:
                                        marketplaceAttributeValue = (wert.WertDateTime ?? DateTime.Now).ToString();
                                        break;
                                    default:
                                        marketplaceAttributeValue = wert.WertVarchar;
                                        break;
                                }

                                // Attributnamen überprüfen (auf Trennzeichen)
                                if (marketplaceAttributeName.Contains("|"))
                                {
                                    // Trennzeichen gefunden...
                                    string[] splits = marketplaceAttributeName.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                    // die richtige Anzahl an Teilen in der Attribut-Angabe?
                                    if (splits.Length == 4)
                                    {
                                        // Only four-part names with an accepted prefix pass. For
                                        // example, "unicorn|shopx|de|lieferzeit" has the
                                        // marketplace "shopx", the language "de" and the parameter
                                        // "lieferzeit".
                                        string prefix = splits[0].Trim().ToLower();
                                        if (prefix.Equals("unicorn") || prefix.Equals("draderel") || prefix.Equals("unicorn 2"))
                                        {
                                            string compareTo = splits[1].Trim().ToLower();
                                            string language = splits[2].Trim().ToLower();
                                            string marketplaceAttributeNameStripped = splits[3].Trim().ToLower();

                                            // Parts for which Sprache.Find returns null are
                                            // skipped, so such an entry is lost even when the
                                            // marketplace matches.
                                            Sprache sprache = Sprache.Find(language);
                                            if(sprache != null)
                                            {
                                                // The language entry is created before the
                                                // marketplace check, so the result can hold
                                                // languages with an empty inner dictionary.
                                                if (!wawiArticleAttributes.ContainsKey(sprache))
                                                {
                                                    wawiArticleAttributes.Add(sprache, new Dictionary<string, string>());
                                                }
                                                // A parameter for this marketplace, or for "all" or
                                                // "alle", is stored under its bare name for that
                                                // language. Catalogue-data names get no special key
                                                // in this method.
                                                if (compareTo.Equals(marketplace.ToLower()) || compareTo.Equals("all") || compareTo.Equals("alle"))
                                                {
                                                    wawiArticleAttributes[sprache][marketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                                }
                                            } 
                                        }
                                    }

                                    // hier geht es ausschließlich um einzelne Marktplätze, sonst landen die Parameter im falschen Setup
                                    // wenn Marketplace "billiger.de" ist, dann will keiner "Hood.de" sehen...

                                    // schauen, ob es 4 Einträge sind: unicorn|marketplace|sprache|parameter

                                    // wenn gefunden, dann im wawiArticleAttributes setzen
                                }
                            }
                        }
                    }

                    // Alternativ auch gehen, wenn der Gruppen-Name des Attributs "unicorn" ist.
                    string quelle = (tAttribut.GruppeName ?? string.Empty).Trim().ToLower();
                    // The group pass expects "marketplace|language|parameter" without a prefix.
                    // Its values can overwrite those from the first pass for the same language and
                    // parameter.
                    if ((quelle.Equals("unicorn") || quelle.Equals("draderel") || quelle.Equals("unicorn 2")) && tAttributSprache != null && tAttributSprache.Name != null)
                    {
                        // Wert holen...
                        TArtikelAttributSprache wert = wawi.Select<TArtikelAttributSprache>().Where(TArtikelAttributSprache.Columns.ArtikelAttribut, tArtikelAttribut.Id).ExecuteFirst();
                        if (wert != null)
                        {
                            // Wert wurde gefunden

                            // TAttributeSprache gibt Attributname gefunden (durch | getrennt)
                            // z.B. "hood|de|nan_schnellversand_de"
                            string marketplaceAttributeName = tAttributSprache.Name.ToLower().Trim();
                            // As in GetAttributes, only boolean fields are converted, with WertInt
                            // equal to 1 giving "True".
                            string marketplaceAttributeValue = tAttribut.FeldTyp == (int)FeldTyp.FT_BOOL ? (wert.WertInt == 1).ToString() : wert.WertVarchar;

                            // Attributnamen überprüfen (auf Trennzeichen)
                            if (marketplaceAttributeName.Contains("|"))
                            {
                                // Trennzeichen gefunden...
                                string[] splits = marketplaceAttributeName.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                                // die richtige Anzahl an Teilen in der Attribut-Angabe?
                                if (splits.Length == 3)
                                {
                                    // Only three-part names are used here. For example,
                                    // "shopx|de|lieferzeit" has the marketplace "shopx", the
                                    // language "de" and the parameter "lieferzeit".
                                    string compareTo = splits[0].Trim().ToLower();
                                    string language = splits[1].Trim().ToLower();
                                    string marketplaceAttributeNameStripped = splits[2].Trim().ToLower();

                                    Sprache sprache = Sprache.Find(language);
                                    if (sprache != null)
                                    {
                                        // As above, the language gets its inner dictionary even if
                                        // the marketplace check then fails.
                                        if (!wawiArticleAttributes.ContainsKey(sprache))
                                        {
                                            wawiArticleAttributes.Add(sprache, new Dictionary<string, string>());
                                        }
                                        if (compareTo.Equals(marketplace.ToLower()) || compareTo.Equals("all") || compareTo.Equals("alle"))
                                        {
                                            wawiArticleAttributes[sprache][marketplaceAttributeNameStripped] = marketplaceAttributeValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Each language maps to its own parameter dictionary, and a language may map to an
            // empty one.
            return wawiArticleAttributes;
        }

        #endregion
        #endregion
    }
}
