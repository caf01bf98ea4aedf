/*
 * Maps tArtikelText, which holds one long and one short description per article key and language
 * key, and moves those texts between the database and an Artikel. UpdateBeschreibung fills the
 * article's per-language dictionaries from the rows. SaveBeschreibung and SaveKurzBeschreibung
 * write the article's main texts into the row for one language, creating that row when it is
 * absent.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public class TArtikelText : WawiTable
    {
        public enum Columns
        {
            Artikel = 0,
            KurzBeschreibung,
            Beschreibung,
            Sprache
        }

        public TArtikelText() : base(typeof (Columns))
        {
        }

        public override string TableName => "tArtikelText";

        public override bool HasId => false;

        /// <summary>
        /// Held as int, so callers holding a long WawiId cast it down, as the save methods do.
        /// </summary>
        public int Artikel
        {
            get
            {
                return GetInt32((int) Columns.Artikel);
            }
            set
            {
                this[(int) Columns.Artikel] = value;
            }
        }

        public string KurzBeschreibung
        {
            get
            {
                return this[(int) Columns.KurzBeschreibung];
            }
            set
            {
                this[(int) Columns.KurzBeschreibung] = value;
            }
        }

        public string Beschreibung
        {
            get
            {
                return this[(int) Columns.Beschreibung];
            }
            set
            {
                this[(int) Columns.Beschreibung] = value;
            }
        }

        public int Sprache
        {
            get
            {
                return GetInt32((int) Columns.Sprache);
            }
            set
            {
                this[(int) Columns.Sprache] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Artikel,"kArtikel");
            RegisterColumn((int) Columns.KurzBeschreibung,"cKurzBeschreibung");
            RegisterColumn((int) Columns.Beschreibung,"cBeschreibung");
            RegisterColumn((int) Columns.Sprache,"kSprache");
        }

        /// <summary>
        /// Works on each supported language that TSpracheUsed.FindByIso resolves and skips the
        /// others. Only missing or empty dictionary entries are filled, so text already on the
        /// article wins over the database. The dictionary keys are the language objects returned by
        /// FindByIso, not the ones passed in.
        /// </summary>
        public static void UpdateBeschreibung(DatabaseConnector wawi, Artikel artikel, List<Sprache> supportedLanguages)
        {
            foreach (Sprache sprache in supportedLanguages)
            {
                Sprache wawiSprache = TSpracheUsed.FindByIso(wawi, sprache);

                if (wawiSprache != null)
                {
                    // Only a row whose two text columns are both non-null counts; a row with one
                    // null text is treated like no row at all.
                    TArtikelText artikeltext = wawi.Select<TArtikelText>().Where(Columns.Artikel, artikel.WawiId).WhereRaw(Columns.KurzBeschreibung, "is not null").WhereRaw(Columns.Beschreibung, "is not null").Where(Columns.Sprache, wawiSprache.WawiId).ExecuteFirst();

                    // The dictionaries are created on demand so the ContainsKey and indexer calls
                    // below never meet null.
                    if (artikel.Beschreibungen == null)
                    {
                        artikel.Beschreibungen = new Dictionary<Sprache, String>();
                    }

                    if (artikel.KurzBeschreibungen == null)
                    {
                        artikel.KurzBeschreibungen = new Dictionary<Sprache, String>();
                    }

                    if (artikel.Bezeichnungen == null)
                    {
                        artikel.Bezeichnungen = new Dictionary<Sprache, String>();
                    }

                    // For a non-standard language the texts come from the row. Example: the row's
                    // Beschreibung is "Blau"; a dictionary entry "" has no content and becomes
                    // "Blau", while an entry "Rot" is kept. Without a row, nothing changes for
                    // that language.
                    if (artikeltext != null && !wawiSprache.Standard)
                    {
                        if (!artikel.Beschreibungen.ContainsKey(wawiSprache) || !TextUtils.HasContent(artikel.Beschreibungen[wawiSprache], false))
                        {
                            artikel.Beschreibungen[wawiSprache] = artikeltext.Beschreibung;
                        }

                        if (!artikel.KurzBeschreibungen.ContainsKey(wawiSprache) || !TextUtils.HasContent(artikel.KurzBeschreibungen[wawiSprache], false))
                        {
                            artikel.KurzBeschreibungen[wawiSprache] = artikeltext.KurzBeschreibung;
                        }
                    }
                    else if (wawiSprache.Standard)
                    {
                        // The standard language takes the article's own Beschreibung and
                        // KurzBeschreibung instead of the database row, whether or not a row was
                        // found.
                        if (!artikel.Beschreibungen.ContainsKey(wawiSprache) || !TextUtils.HasContent(artikel.Beschreibungen[wawiSprache], false))
                        {
                            artikel.Beschreibungen[wawiSprache] = artikel.Beschreibung;
                        }

                        if (!artikel.KurzBeschreibungen.ContainsKey(wawiSprache) || !TextUtils.HasContent(artikel.KurzBeschreibungen[wawiSprache], false))
                        {
                            artikel.KurzBeschreibungen[wawiSprache] = artikel.KurzBeschreibung;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upsert keyed by article and language: the first matching row is reused, otherwise a new
        /// one is given both keys. Only Beschreibung is written, and it is taken from the article's
        /// main Beschreibung rather than from its per-language dictionary. On a new row
        /// KurzBeschreibung is left unset.
        /// </summary>
        public static void SaveBeschreibung(DatabaseConnector wawi, Artikel artikel, Sprache sprache)
        {
            TArtikelText artikelText = wawi.Select<TArtikelText>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();

            if (artikelText == null)
            {
                artikelText = new TArtikelText();
                artikelText.Artikel = (int)artikel.WawiId;
                artikelText.Sprache = (int)sprache.WawiId;
            }

            artikelText.Beschreibung = artikel.Beschreibung;
            wawi.Save(artikelText);
        }

        /// <summary>
        /// Counterpart of SaveBeschreibung for the short text: only KurzBeschreibung is written.
        /// Saving both texts for one language therefore takes both calls, and each call runs its
        /// own lookup.
        /// </summary>
        public static void SaveKurzBeschreibung(DatabaseConnector wawi, Artikel artikel, Sprache sprache)
        {
            TArtikelText artikelText = wawi.Select<TArtikelText>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();

            if (artikelText == null)
            {
                artikelText = new TArtikelText();
                artikelText.Artikel = (int)artikel.WawiId;
                artikelText.Sprache = (int)sprache.WawiId;
            }

            artikelText.KurzBeschreibung = artikel.KurzBeschreibung;
            wawi.Save(artikelText);
        }
    }
}
