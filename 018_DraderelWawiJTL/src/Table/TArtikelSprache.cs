/*
 * Maps tArtikelSprache, article text rows keyed by kArtikel and kSprache, and fills an Artikel's
 * text dictionaries from it. UpdateBeschreibung resolves each requested language through
 * TSpracheUsed.FindByIso and reads one row for that article and language. It copies the row's
 * texts only into dictionary entries that are missing or empty. For the standard language it
 * copies the article's own Beschreibung and KurzBeschreibung instead.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public class TArtikelSprache : WawiTable
    {
        public TArtikelSprache()
         : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tArtikelSprache";
            }
        }

        /// <summary>
        /// No id column is registered among the seven below.
        /// </summary>
        public override bool HasId
        {
            get
            {
                return false;
            }
        }

        public int Artikel
        {
            get
            {
                return this.GetInt32(0);
            }
            set
            {
                this[0] = value;
            }
        }

        public int Sprache
        {
            get
            {
                return this.GetInt32(1);
            }
            set
            {
                this[1] = value;
            }
        }

        public string Name
        {
            get
            {
                return (string)this[2];
            }
            set
            {
                this[2] = value;
            }
        }

        public string Beschreibung
        {
            get
            {
                return (string)this[3];
            }
            set
            {
                this[3] = value;
            }
        }

        public string KurzBeschreibung
        {
            get
            {
                return (string)this[4];
            }
            set
            {
                this[4] = value;
            }
        }

        public string Seo
        {
            get
            {
                return (string)this[5];
            }
            set
            {
                this[5] = value;
            }
        }

        public int Plattform
        {
            get
            {
                return this.GetInt32(6);
            }
            set
            {
                this[6] = value;
            }
        }

        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kArtikel");
            base.RegisterColumn(1, "kSprache");
            base.RegisterColumn(2, "cName");
            base.RegisterColumn(3, "cBeschreibung");
            base.RegisterColumn(4, "cKurzBeschreibung");
            base.RegisterColumn(5, "cSeo");
            base.RegisterColumn(6, "kPlattform");
        }

        /// <summary>
        /// Entries in Beschreibungen, KurzBeschreibungen or Bezeichnungen that already have content
        /// are kept, so text set elsewhere takes precedence over the database. Languages that
        /// FindByIso cannot resolve are skipped, and supportedLanguages must not be null because
        /// foreach runs over it directly. Example: for a non-standard language, an empty string in
        /// Beschreibungen is replaced by the row's Beschreibung, while existing text stays.
        /// </summary>
        public static void UpdateBeschreibung(DatabaseConnector wawi, Artikel artikel, List<Sprache> supportedLanguages)
        {
            foreach (Sprache current in supportedLanguages)
            {
                Sprache sprache = TSpracheUsed.FindByIso(wawi, current);
                if (sprache != null)
                {
                    // Rows with a null Beschreibung or KurzBeschreibung are excluded. Plattform is
                    // not filtered, so ExecuteFirst takes the first row of any platform.
                    TArtikelSprache tArtikelSprache = wawi.Select<TArtikelSprache>()
                        .Where(Columns.Artikel, artikel.WawiId)
                        .WhereRaw(Columns.KurzBeschreibung, "is not null")
                        .WhereRaw(Columns.Beschreibung, "is not null")
                        .Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();

                    // The dictionaries are created before any check. After the loop, all three are
                    // non-null whenever at least one language resolved, even if nothing was
                    // copied.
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
                    // Database texts apply only to non-standard languages. For the standard
                    // language, a found row is ignored.
                    if (tArtikelSprache != null && !sprache.Standard)
                    {
                        if (!artikel.Beschreibungen.ContainsKey(sprache) || !TextUtils.HasContent(artikel.Beschreibungen[sprache], false))
                        {
                            artikel.Beschreibungen[sprache] = tArtikelSprache.Beschreibung;
                        }
                        if (!artikel.KurzBeschreibungen.ContainsKey(sprache) || !TextUtils.HasContent(artikel.KurzBeschreibungen[sprache], false))
                        {
                            artikel.KurzBeschreibungen[sprache] = tArtikelSprache.KurzBeschreibung;
                        }
                        // The row's Name fills Bezeichnungen, which has no counterpart in the
                        // standard-language branch.
                        if (!artikel.Bezeichnungen.ContainsKey(sprache) || !TextUtils.HasContent(artikel.Bezeichnungen[sprache], false))
                        {
                            artikel.Bezeichnungen[sprache] = tArtikelSprache.Name;
                        }
                    }
                    else
                    {
                        // For the standard language, the article's own fields fill missing entries
                        // and Bezeichnungen is left alone. A non-standard language without a
                        // matching row gets nothing.
                        if (sprache.Standard)
                        {
                            if (!artikel.Beschreibungen.ContainsKey(sprache) || !TextUtils.HasContent(artikel.Beschreibungen[sprache], false))
                            {
                                artikel.Beschreibungen[sprache] = artikel.Beschreibung;
                            }
                            if (!artikel.KurzBeschreibungen.ContainsKey(sprache) || !TextUtils.HasContent(artikel.KurzBeschreibungen[sprache], false))
                            {
                                artikel.KurzBeschreibungen[sprache] = artikel.KurzBeschreibung;
                            }
                        }
                    }
                }
            }
        }

        public enum Columns
        {
            Artikel,
            Sprache,
            Name,
            Beschreibung,
            KurzBeschreibung,
            Seo,
            Plattform
        }
    }
}
