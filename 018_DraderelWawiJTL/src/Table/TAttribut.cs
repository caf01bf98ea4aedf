using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Article attribute of the old schema (tAttribut). The value is in one of the linked rows
    /// tTextattr, tString, tInt or tFloat; a link of 0 means none. KArtikel and CName are the names
    /// the catalogue data add-ons use for Artikel and Name.
    /// </summary>
    public sealed class TAttribut : WawiTable
    {
        public enum Columns
        {
            ID, Artikel, Name, Text, String, Int, Float,
            KArtikel = Artikel, CName = Name
        }

        public TAttribut() : base(typeof(Columns)) {}

        public override string TableName => "tAttribut";

        public long Artikel {
            get => GetInt64((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public string Name {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }
        public long Text {
            get => GetInt64((int) Columns.Text);
            set => this[(int) Columns.Text] = value;
        }
        public long String {
            get => GetInt64((int) Columns.String);
            set => this[(int) Columns.String] = value;
        }
        public long Int {
            get => GetInt64((int) Columns.Int);
            set => this[(int) Columns.Int] = value;
        }
        public long Float {
            get => GetInt64((int) Columns.Float);
            set => this[(int) Columns.Float] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kAttribut");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Text, "kTextAttr");
            RegisterColumn((int) Columns.String, "kString");
            RegisterColumn((int) Columns.Int, "kInt");
            RegisterColumn((int) Columns.Float, "kFloat");
        }

        /// <summary>
        /// Reads the value from whichever linked row is set; null when none is.
        /// </summary>
        public string GetValue(DatabaseConnector wawi)
        {
            if (Text != 0)
                return wawi.Select<TTextattr>().Where(TTextattr.Columns.ID, Text).ExecuteFirst()?.Value;
            if (String != 0)
                return wawi.Select<TString>().Where(TString.Columns.ID, String).ExecuteFirst()?.Value;
            if (Int != 0)
                return wawi.Select<TInt>().Where(TInt.Columns.ID, Int).ExecuteFirst()?.Value.ToString();
            if (Float != 0)
                return wawi.Select<TFloat>().Where(TFloat.Columns.ID, Float).ExecuteFirst()?.Value.ToString();
            return null;
        }

        /// <summary>
        /// Adds every attribute of the article that has a value to ArtikelAttribute, skipping one
        /// with the same title and value. The old schema has one language, so supportedLanguages
        /// is not needed.
        /// </summary>
        public static void AddAttribute(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel, List<Sprache> supportedLanguages)
        {
            if (artikel.ArtikelAttribute == null)
            {
                artikel.ArtikelAttribute = new List<ArtikelAttribut>();
            }
            foreach (var tAttribut in wawi.Select<TAttribut>().Where(Columns.Artikel, artikel.WawiId).Execute())
            {
                var wert = tAttribut.GetValue(wawi);
                if (tAttribut.Name == null || wert == null)
                {
                    continue;
                }
                if (artikel.ArtikelAttribute.All(a => a.Titel != tAttribut.Name || a.Wert != wert))
                {
                    artikel.ArtikelAttribute.Add(new ArtikelAttribut { WawiId = tAttribut.Id, Titel = tAttribut.Name, Wert = wert });
                }
            }
        }
    }
}
