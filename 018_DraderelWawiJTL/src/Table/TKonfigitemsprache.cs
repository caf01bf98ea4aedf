/*
 * Maps rows of tkonfigitemsprache, which hold Name and Beschreibung keyed by Konfigitem and
 * Sprache, and picks the row to use for a shop. GetLanguage first tries the language from the
 * shop's settings and then the standard language. Each attempt queries by the item's Id and the
 * language's WawiId.
 */
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKonfigitemsprache : WawiTable
    {
        public TKonfigitemsprache() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tkonfigitemsprache"; }
        }

        /// <summary>
        /// HasId is false, and Columns has no ID member.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
        }

        public string Konfigitem
        {
            // Read with ?.ToString(), so a null value stays null and any other stored value comes
            // back as text. Name and Beschreibung instead cast the value to string directly.
            get { return this[(int)Columns.Konfigitem]?.ToString(); }
            set { this[(int)Columns.Konfigitem] = value; }
        }

        public int Sprache
        {
            get { return GetInt32((int)Columns.Sprache); }
            set { this[(int)Columns.Sprache] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public string Beschreibung
        {
            get { return (string)this[(int)Columns.Beschreibung]; }
            set { this[(int)Columns.Beschreibung] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Konfigitem, "kKonfigitem");
            RegisterColumn((int)Columns.Sprache, "kSprache");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Beschreibung, "cBeschreibung");
        }

        /// <summary>
        /// Returns null when neither the shop's language nor the standard language has a row for
        /// this item.
        /// </summary>
        public static TKonfigitemsprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TKonfigitem tKonfigitem)
        {
            TKonfigitemsprache language = null;
            Sprache sprache = SettingsConnector.LoadSettings(unicorn, shop, false).Language;
            if (sprache != null)
            {
                language = wawi.Select<TKonfigitemsprache>()
                    .Where(Columns.Konfigitem, tKonfigitem.Id).Where(Columns.Sprache, sprache.WawiId)
                    .ExecuteFirst();
            }
            // Runs both when the settings had no language and when the first query found no row.
            // The standard language is therefore queried even if it is the same language just
            // tried.
            if (language == null)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
                if (sprache != null)
                {
                    language = wawi.Select<TKonfigitemsprache>()
                        .Where(Columns.Konfigitem, tKonfigitem.Id).Where(Columns.Sprache, sprache.WawiId)
                        .ExecuteFirst();
                }
            }
            return language;
        }

        public enum Columns
        {
            Konfigitem,
            Sprache,
            Name,
            Beschreibung
        }
    }
}
