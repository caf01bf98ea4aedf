/*
 * Maps the tkonfiggruppesprache table, which holds a name and description per Konfiggruppe and
 * Sprache, and picks the row to show for a shop. GetLanguage tries the shop's language from the
 * unicorn settings first and falls back to the standard Wawi language.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKonfiggruppesprache : WawiTable
    {
        public TKonfiggruppesprache()
            : base(typeof (Columns))
        {
            
        }

        #region Abstract Stuff
        public override string TableName { get { return "tkonfiggruppesprache"; } }

        /// <summary>
        /// No ID slot exists; GetLanguage identifies a row by the Konfiggruppe and Sprache pair
        /// instead.
        /// </summary>
        public override bool HasId { get { return false; } }

        /// <summary>
        /// Konfiggruppe is slot 0, since no ID member comes before it.
        /// </summary>
        public enum Columns { Konfiggruppe, Sprache, Name, Beschreibung }

        public int Konfiggruppe
        {
            get
            {
                return GetInt32((int) Columns.Konfiggruppe);
            }
            set
            {
                this[(int)Columns.Konfiggruppe] = value;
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
                this[(int)Columns.Sprache] = value;
            }
        }

        public string Name
        {
            get
            {
                return (string) this[(int) Columns.Name];
            }
            set
            {
                this[(int)Columns.Name] = value;
            }
        }

        public string Beschreibung
        {
            get
            {
                return (string) this[(int) Columns.Beschreibung];
            }
            set
            {
                this[(int)Columns.Beschreibung] = value;
            }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Konfiggruppe, "kKonfiggruppe");
            RegisterColumn((int)Columns.Sprache, "kSprache");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Beschreibung, "cBeschreibung");
        }

        #endregion

        public static TKonfiggruppesprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            TArtikelkonfiggruppe tArtikelkonfiggruppe)
        {
            TKonfiggruppesprache tkonfiggruppesprache = null;

            // LoadSettings with false supplies the shop language; when it has none, the first
            // query is skipped.
            Sprache sprache = unicorn.LoadSettings(shop, false).Language;
            if(sprache != null)
            {
                // ExecuteFirst keeps one row, or null when the group has no text in that language.
                tkonfiggruppesprache = wawi.Select<TKonfiggruppesprache>()
                    .Where(Columns.Konfiggruppe, tArtikelkonfiggruppe.Konfiggruppe)
                    .Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();
            }

            // The fallback runs when the shop language is missing or has no row; if the standard
            // language is the same one, the same query simply repeats.
            if (tkonfiggruppesprache == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);

                if (sprache != null)
                {
                    tkonfiggruppesprache = wawi.Select<TKonfiggruppesprache>()
                        .Where(Columns.Konfiggruppe, tArtikelkonfiggruppe.Konfiggruppe)
                        .Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();
                }
            }

            // Null when neither language yields a row or no standard language is found.
            return tkonfiggruppesprache;
        }
    }
}
