/*
 * Maps rows of tArtikelBeschreibung, which hold an article's name, short and long description, URL
 * path, title tag and meta texts per language, shop and platform, and resolves those texts with
 * fallbacks. GetArtikelName and GetArtikelLangBeschreibung try the requested shop, then shop 0;
 * GetArtikelKurzBeschreibung also prefers platform 2 over platform 1 over any platform.
 * GetComplete loads or creates the row for an article, shop and language and fills its three texts
 * from those getters. UpdateBeschreibung merges the resolved texts into an Artikel's per-language
 * dictionaries, and InsertOrUpdateText registers the language, checks GetComplete for existing
 * text and then writes through a stored procedure.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;

#endregion

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TArtikelBeschreibung : WawiTable
    {
        public enum Columns
        {
            Artikel,
            Sprache,
            Plattform,
            Shop,
            Name,
            Beschreibung,
            KurzBeschreibung,
            UrlPfad,
            TitleTag,
            MetaKeywords,
            MetaDescription,
            /// <summary>
            /// KArtikel is an alias with the same value as Artikel, so both names address the same
            /// column index; RegisterColumns registers it once.
            /// </summary>
            KArtikel = Artikel
        }

        public TArtikelBeschreibung()
            : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tArtikelBeschreibung"; }
        }

        public int Artikel
        {
            get { return GetInt32((int) Columns.Artikel); }
            set { this[(int) Columns.Artikel] = value; }
        }

        public int Sprache
        {
            get { return GetInt32((int) Columns.Sprache); }
            set { this[(int) Columns.Sprache] = value; }
        }

        public int Plattform
        {
            get { return GetInt32((int) Columns.Plattform); }
            set { this[(int) Columns.Plattform] = value; }
        }

        public int Shop
        {
            get { return GetInt32((int) Columns.Shop); }
            set { this[(int) Columns.Shop] = value; }
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Beschreibung
        {
            get { return (string) this[(int) Columns.Beschreibung]; }
            set { this[(int) Columns.Beschreibung] = value; }
        }

        public string KurzBeschreibung
        {
            get { return (string) this[(int) Columns.KurzBeschreibung]; }
            set { this[(int) Columns.KurzBeschreibung] = value; }
        }

        public string UrlPfad
        {
            get { return (string) this[(int) Columns.UrlPfad]; }
            set { this[(int) Columns.UrlPfad] = value; }
        }

        public string TitleTag
        {
            get { return (string) this[(int) Columns.TitleTag]; }
            set { this[(int) Columns.TitleTag] = value; }
        }

        public string MetaKeywords
        {
            get { return (string) this[(int) Columns.MetaKeywords]; }
            set { this[(int) Columns.MetaKeywords] = value; }
        }

        public string MetaDescription
        {
            get { return (string) this[(int) Columns.MetaDescription]; }
            set { this[(int) Columns.MetaDescription] = value; }
        }

        /// <summary>
        /// Each ordinal is bound to its SQL column name; the ordinals must match the Columns enum
        /// used by the properties.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.Plattform, "kPlattform");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int) Columns.KurzBeschreibung, "cKurzBeschreibung");
            RegisterColumn((int) Columns.UrlPfad, "cUrlPfad");
            RegisterColumn((int) Columns.TitleTag, "cTitleTag");
            RegisterColumn((int) Columns.MetaKeywords, "cMetaKeywords");
            RegisterColumn((int) Columns.MetaDescription, "cMetaDescription");
        }

        /// <summary>
        /// The row lookup filters on article, shop and language but not on platform, so an existing
        /// row of any platform may be returned. When none exists, a new object is built with
        /// platform 1. In both cases Name, KurzBeschreibung and Beschreibung are then replaced with
        /// the results of the three fallback getters. They may therefore come from shop 0 or
        /// another platform rather than from this row, and they are empty strings when no text
        /// exists anywhere.
        /// </summary>
        public static TArtikelBeschreibung GetComplete(DatabaseConnector wawi, Artikel artikel, int shopId,
            Sprache sprache = null)
        {
            // A null language means the standard language from TSpracheUsed.GetStandard; the
            // getters called below receive the resolved value and so do not repeat that lookup.
            if (sprache == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
            }

            var artikelBeschreibung = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, shopId)
                .Where(Columns.Sprache, sprache.WawiId)
                .ExecuteFirst();

            if (artikelBeschreibung == null)
            {
                // Nothing here inserts the new object into the table.
                artikelBeschreibung = new TArtikelBeschreibung();
                artikelBeschreibung.Artikel = (int) artikel.WawiId;
                artikelBeschreibung.Plattform = 1;
                artikelBeschreibung.Shop = shopId;
                artikelBeschreibung.Sprache = (int) sprache.WawiId;
            }

            artikelBeschreibung.Name = GetArtikelName(wawi, artikel, shopId, sprache).Name;
            artikelBeschreibung.KurzBeschreibung = GetArtikelKurzBeschreibung(wawi, artikel, shopId, sprache).KurzBeschreibung;
            artikelBeschreibung.Beschreibung = GetArtikelLangBeschreibung(wawi, artikel, shopId, sprache).Beschreibung;

            return artikelBeschreibung;
        }

        /// <summary>
        /// Returns the first row whose name is neither NULL nor empty, looking first in the
        /// requested shop and then in shop 0; platform is not filtered. Example: shopId 3 tries
        /// shop 3, then shop 0; with shopId 0 the same query simply runs twice. If both miss, a
        /// detached object with all three texts set to empty strings is returned, so callers never
        /// get null.
        /// </summary>
        public static TArtikelBeschreibung GetArtikelName(DatabaseConnector wawi, Artikel artikel, int shopId,
            Sprache sprache = null)
        {
            TArtikelBeschreibung artikelBeschreibung = null;
            if (sprache == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
            }

            // NULLIF(column, '') turns an empty string into NULL, so the raw condition drops both
            // NULL and empty names.
            var query = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, shopId)
                .WhereRaw("AND NULLIF(", Columns.Name, ", '') IS NOT NULL");
            // sprache is only null here when GetStandard yielded null, and then the language
            // filter is left out. The result of Where is discarded, so this relies on Where adding
            // the filter to query itself.
            if (sprache != null)
            {
                query.Where(Columns.Sprache, sprache.WawiId);
            }
            artikelBeschreibung = query.ExecuteFirst();

            if (artikelBeschreibung == null)
            {
                // A fresh query is built for the fallback instead of changing the shop filter on
                // the first one.
                query = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, 0)
                .WhereRaw("AND NULLIF(", Columns.Name, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            if (artikelBeschreibung == null)
            {
                // The fallback object carries no key values, only empty texts.
                artikelBeschreibung = new TArtikelBeschreibung();
                artikelBeschreibung.Name = string.Empty;
                artikelBeschreibung.Beschreibung = string.Empty;
                artikelBeschreibung.KurzBeschreibung = string.Empty;
            }
            return artikelBeschreibung;
        }

        /// <summary>
        /// Tries six queries in a fixed order and stops at the first row with a non-empty short
        /// description: requested shop with platform 2, shop 0 with platform 2, requested shop with
        /// platform 1, shop 0 with platform 1, then requested shop and shop 0 with any platform.
        /// Platform thus outranks shop: for shopId 3, a text in shop 0 on platform 2 wins over one
        /// in shop 3 on platform 1.
        /// </summary>
        public static TArtikelBeschreibung GetArtikelKurzBeschreibung(DatabaseConnector wawi, Artikel artikel, int shopId,
            Sprache sprache = null)
        {
            TArtikelBeschreibung artikelBeschreibung = null;
            if (sprache == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
            }

            var query = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, shopId)
                .Where(Columns.Plattform, 2)
                .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
            if (sprache != null)
            {
                query.Where(Columns.Sprache, sprache.WawiId);
            }
            artikelBeschreibung = query.ExecuteFirst();

            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                    .Where(Columns.Artikel, artikel.WawiId)
                    .Where(Columns.Shop, 0)
                    .Where(Columns.Plattform, 2)
                    .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                    .Where(Columns.Artikel, artikel.WawiId)
                    .Where(Columns.Shop, shopId)
                    .Where(Columns.Plattform, 1)
                    .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                    .Where(Columns.Artikel, artikel.WawiId)
                    .Where(Columns.Shop, 0)
                    .Where(Columns.Plattform, 1)
                    .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            // The last two steps drop the platform filter, so rows of platforms other than 1 and 2
            // are also found.
            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                    .Where(Columns.Artikel, artikel.WawiId)
                    .Where(Columns.Shop, shopId)
                    .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                    .Where(Columns.Artikel, artikel.WawiId)
                    .Where(Columns.Shop, 0)
                    .WhereRaw("AND NULLIF(", Columns.KurzBeschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            // As in GetArtikelName, a miss everywhere yields a detached object with empty texts
            // rather than null.
            if (artikelBeschreibung == null)
            {
                artikelBeschreibung = new TArtikelBeschreibung();
                artikelBeschreibung.Name = string.Empty;
                artikelBeschreibung.Beschreibung = string.Empty;
                artikelBeschreibung.KurzBeschreibung = string.Empty;
            }
            return artikelBeschreibung;
        }

        /// <summary>
        /// Same two-step search as GetArtikelName, applied to the long description: requested shop,
        /// then shop 0, any platform, skipping NULL or empty values.
        /// </summary>
        public static TArtikelBeschreibung GetArtikelLangBeschreibung(DatabaseConnector wawi, Artikel artikel, int shopId,
            Sprache sprache = null)
        {
            TArtikelBeschreibung artikelBeschreibung = null;
            if (sprache == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
            }

            var query = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, shopId)
                .WhereRaw("AND NULLIF(", Columns.Beschreibung, ", '') IS NOT NULL");
            if (sprache != null)
            {
                query.Where(Columns.Sprache, sprache.WawiId);
            }
            artikelBeschreibung = query.ExecuteFirst();

            if (artikelBeschreibung == null)
            {
                query = wawi.Select<TArtikelBeschreibung>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Shop, 0)
                .WhereRaw("AND NULLIF(", Columns.Beschreibung, ", '') IS NOT NULL");
                if (sprache != null)
                {
                    query.Where(Columns.Sprache, sprache.WawiId);
                }
                artikelBeschreibung = query.ExecuteFirst();
            }

            if (artikelBeschreibung == null)
            {
                artikelBeschreibung = new TArtikelBeschreibung();
                artikelBeschreibung.Name = string.Empty;
                artikelBeschreibung.Beschreibung = string.Empty;
                artikelBeschreibung.KurzBeschreibung = string.Empty;
            }
            return artikelBeschreibung;
        }

        /// <summary>
        /// For each requested language that FindByIso resolves, loads the combined texts through
        /// GetComplete and merges them into the article's Beschreibungen, KurzBeschreibungen and
        /// Bezeichnungen dictionaries, creating any dictionary that is null. Languages FindByIso
        /// does not resolve are skipped. What gets written depends on whether the language is the
        /// standard one and, for the standard language, on vako.
        /// </summary>
        public static void UpdateBeschreibung(DatabaseConnector wawi, Artikel artikel, List<Sprache> supportedLanguages,
            int shopId, bool vako = false)
        {
            foreach (var language in supportedLanguages)
            {
                var lang = TSpracheUsed.FindByIso(wawi, language);
                if (lang != null)
                {
                    var artikelBeschreibung = GetComplete(wawi, artikel, shopId, sprache: lang);

                    if (artikel.Beschreibungen == null)
                    {
                        artikel.Beschreibungen = new Dictionary<Sprache, string>();
                    }
                    if (artikel.KurzBeschreibungen == null)
                    {
                        artikel.KurzBeschreibungen = new Dictionary<Sprache, string>();
                    }
                    if (artikel.Bezeichnungen == null)
                    {
                        artikel.Bezeichnungen = new Dictionary<Sprache, string>();
                    }
                    // For a non-standard language, a dictionary entry is filled from the database
                    // only when it is missing, has no content, or still holds the matching
                    // placeholder constant; existing real text is kept. The database value may
                    // itself be an empty string.
                    if (artikelBeschreibung != null && !lang.Standard)
                    {  
                        if (!artikel.Beschreibungen.ContainsKey(lang) ||
                            !TextUtils.HasContent(artikel.Beschreibungen[lang], noWhitespaces: false) ||
                            (artikel.Beschreibungen[lang]).Equals(Constants.BeschreibungFolgt))
                        {
                            artikel.Beschreibungen[lang] = artikelBeschreibung.Beschreibung;
                        }

                        if (!artikel.KurzBeschreibungen.ContainsKey(lang) ||
                            !TextUtils.HasContent(artikel.KurzBeschreibungen[lang], noWhitespaces: false) ||
                            (artikel.KurzBeschreibungen[lang]).Equals(Constants.KurzBeschreibungFolgt))
                        {
                            artikel.KurzBeschreibungen[lang] = artikelBeschreibung.KurzBeschreibung;
                        }

                        if (!artikel.Bezeichnungen.ContainsKey(lang) ||
                            !TextUtils.HasContent(artikel.Bezeichnungen[lang], noWhitespaces: false) ||
                            (artikel.Bezeichnungen[lang]).Equals(Constants.NameFolgt))
                        {
                            artikel.Bezeichnungen[lang] = artikelBeschreibung.Name;
                        }
                    }
                    else if (lang.Standard)
                    {
                        // Without vako, empty or placeholder entries are filled from the article's
                        // own Beschreibung and KurzBeschreibung properties, not from the database.
                        if (!vako)
                        {
                            if (!artikel.Beschreibungen.ContainsKey(lang) ||
                                !TextUtils.HasContent(artikel.Beschreibungen[lang], noWhitespaces: false) ||
                                (artikel.Beschreibungen[lang]).Equals(Constants.BeschreibungFolgt))
                            {
                                artikel.Beschreibungen[lang] = artikel.Beschreibung;
                            }
                            if (!artikel.KurzBeschreibungen.ContainsKey(lang) ||
                                !TextUtils.HasContent(artikel.KurzBeschreibungen[lang], noWhitespaces: false) ||
                                (artikel.KurzBeschreibungen[lang]).Equals(Constants.KurzBeschreibungFolgt))
                            {
                                artikel.KurzBeschreibungen[lang] = artikel.KurzBeschreibung;
                            }
                        } else
                        {
                            // With vako, database texts that have content overwrite the entries
                            // whatever they held before; empty database texts leave the entries as
                            // they are.
                            if (TextUtils.HasContent(artikelBeschreibung.Beschreibung))
                            {
                                artikel.Beschreibungen[lang] = artikelBeschreibung.Beschreibung;
                            }
                            if (TextUtils.HasContent(artikelBeschreibung.KurzBeschreibung))
                            {
                                artikel.KurzBeschreibungen[lang] = artikelBeschreibung.KurzBeschreibung;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one text of an article for a language and optional shop. Calls with no article
        /// id, no language, or text without content return silently, and a missing shop becomes
        /// shop 0. Unless allowUpdate is set, the write is skipped when GetComplete already
        /// resolves content for that text type. Because GetComplete uses the fallback getters, text
        /// in shop 0 or on another platform also counts as existing.
        /// </summary>
        public static void InsertOrUpdateText(DatabaseConnector wawi, Artikel artikel, Sprache sprache,
            ArtikelBeschreibungType artikelBeschreibungType, string text,
            WawiShop wawiShop = null, bool allowUpdate = false)
        {
            if (artikel.WawiId <= 0)
            {
                // just ignore
                return;
            }

            if (sprache == null)
            {
                // just ignore
                return;
            }

            if (!TextUtils.HasContent(text, noWhitespaces: false))
            {
                // just ignore
                return;
            }

            if (wawiShop == null)
            {
                wawiShop = new WawiShop(0);
            }

            // 0. check if lang is a tsprachused
            // 1. check if exists in tartikelbeschreibung
            // 2. update or insert
            TSpracheUsed.AddLanguage(wawi, sprache);
            // The language has already been added to the used languages at this point, and only a
            // shop with an id above 0 is linked to it.
            if (wawiShop.WawiId > 0)
            {
                TShopSprache.SetSprachenToShop(wawi, new TShop {Id = wawiShop.WawiId}, new List<Sprache> {sprache});
            }
            // The language is resolved again after AddLanguage so that the object passed on comes
            // from TSpracheUsed, whose WawiId the lookups in GetComplete filter on.
            sprache = TSpracheUsed.FindByIso(wawi, sprache);

            var artikelBeschreibung = GetComplete(wawi, artikel, (int) wawiShop.WawiId, sprache);
            if (!allowUpdate)
            {
                // Type values other than the three listed fall through the switch and are written
                // without any check.
                switch (artikelBeschreibungType)
                {
                    case ArtikelBeschreibungType.Name:
                        if (TextUtils.HasContent(artikelBeschreibung.Name))
                        {
                            return;
                        }
                        break;
                    case ArtikelBeschreibungType.Beschreibung:
                        if (TextUtils.HasContent(artikelBeschreibung.Beschreibung))
                        {
                            return;
                        }
                        break;
                    case ArtikelBeschreibungType.KurzBeschreibung:
                        if (TextUtils.HasContent(artikelBeschreibung.KurzBeschreibung))
                        {
                            return;
                        }
                        break;
                }
            }

            // Only the stored procedure call is guarded; exceptions from AddLanguage,
            // SetSprachenToShop, FindByIso or GetComplete above still propagate. A failed
            // procedure call is only logged.
            try
            {
                Procedures.Unicorn.AddOrUpdateProductText(wawi, artikel, sprache, 1, wawiShop, artikelBeschreibungType, text);
            }
            catch (Exception e)
            {
                Common.Logging.Log.Warning(e);
            }
        }
    }
}
