using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Link of a configurable article to one of its configuration groups (tArtikelKonfiggruppe).
    /// </summary>
    public sealed class TArtikelkonfiggruppe : WawiTable
    {
        public enum Columns
        {
            ID, Artikel, Konfiggruppe, Sort
        }

        public TArtikelkonfiggruppe() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelKonfiggruppe";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public int Konfiggruppe {
            get => GetInt32((int) Columns.Konfiggruppe);
            set => this[(int) Columns.Konfiggruppe] = value;
        }
        public int Sort {
            get => GetInt32((int) Columns.Sort);
            set => this[(int) Columns.Sort] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kArtikelKonfiggruppe");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Konfiggruppe, "kKonfiggruppe");
            RegisterColumn((int) Columns.Sort, "nSort");
        }
    }
}
