/*
 * Maps rows of tArtikelSichtbarkeit, which tie an article, a customer group and a shop together by
 * integer keys, onto typed properties. Each property reads or writes the row slot whose index is
 * its Columns value, and RegisterColumns binds those same indices to the database column names.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table {
    public sealed class TArtikelSichtbarkeit : WawiTable {
        public enum Columns {
            Artikel,
            KundenGruppe,
            Shop
        }

        public TArtikelSichtbarkeit() : base(typeof(Columns)) {
        }

        public override string TableName => "tArtikelSichtbarkeit";

        /// <summary>
        /// The Columns enum has no ID entry, so rows of this table report that they carry no id of
        /// their own.
        /// </summary>
        public override bool HasId => false;

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }

        public int KundenGruppe {
            get => GetInt32((int) Columns.KundenGruppe);
            set => this[(int) Columns.KundenGruppe] = value;
        }

        public int Shop {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.Artikel, @"kArtikel");
            RegisterColumn((int) Columns.KundenGruppe, @"kKundenGruppe");
            RegisterColumn((int) Columns.Shop, @"kShop");
        }
    }
}
