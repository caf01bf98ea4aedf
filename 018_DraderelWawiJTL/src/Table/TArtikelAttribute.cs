using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Name/value attribute of an article in the old schema (tArtikelAttribut). AnCustArtikel and
    /// CName are the names the catalogue data add-ons use for Artikel and Name.
    /// </summary>
    public sealed class TArtikelAttribute : WawiTable
    {
        public enum Columns
        {
            ID, Artikel, Name, Value,
            AnCustArtikel = Artikel, CName = Name
        }

        public TArtikelAttribute() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelAttribut";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public string Name {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }
        public string Value {
            get => (string) this[(int) Columns.Value];
            set => this[(int) Columns.Value] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kArtikelAttribut");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Value, "cWert");
        }

        /// <summary>
        /// The function attributes of an article for one marketplace, as NewTable.TArtikelAttribut
        /// reads them: a plain name is taken as it is (lower-cased), "prefix|marketplace|name" (prefix
        /// unicorn, draderel or "unicorn 2") only for this marketplace or all/alle, and
        /// "unicorn|katalogdaten|name" under its full name.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(DatabaseConnector wawi, Marketplaces marketplace, long artikelId)
        {
            var result = new Dictionary<string, string>();
            foreach (var attribut in wawi.Select<TArtikelAttribute>().Where(Columns.Artikel, artikelId).Execute())
            {
                if (attribut.Name == null)
                {
                    continue;
                }
                var name = attribut.Name.ToLower().Trim();
                var splits = name.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (splits.Length == 1)
                {
                    result[name] = attribut.Value;
                    continue;
                }
                if (splits.Length != 3)
                {
                    continue;
                }
                var prefix = splits[0].Trim();
                var compareTo = splits[1].Trim();
                if (!prefix.Equals("unicorn") && !prefix.Equals("draderel") && !prefix.Equals("unicorn 2"))
                {
                    continue;
                }
                if (compareTo.Equals(marketplace.ToString().ToLower()) || compareTo.Equals("all") || compareTo.Equals("alle"))
                {
                    result[splits[2].Trim()] = attribut.Value;
                }
                if (compareTo.Equals("katalogdaten"))
                {
                    result[string.Format("{0}|{1}|{2}", prefix, compareTo, splits[2].Trim())] = attribut.Value;
                }
            }
            return result;
        }
    }
}
