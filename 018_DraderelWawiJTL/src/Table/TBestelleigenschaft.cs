/*
 * Maps rows of tbestelleigenschaft, the properties recorded on an order line, onto typed
 * properties. Each property reads or writes a row slot by casting its Columns member to an index,
 * and RegisterColumns assigns the same indices to the database column names. The enum order and
 * the registrations must therefore stay aligned. Keys are read as 64-bit integers, the price as a
 * single-precision float, and Wert and Name as strings.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table {
    public sealed class TBestelleigenschaft : WawiTable {
        public enum Columns {
            /// <summary>
            /// ID has no property in this class; it is only registered below, to
            /// kBestellEigenschaft.
            /// </summary>
            ID,
            EigenschaftWert, /* Eigenschaft-Wert-Anbindung */
            BestellPos, /* Bestellposition */
            Artikel, /* Artikelanbindung */
            NettoPreis, /* Nettopreis */
            Wert, /* Wert der Eigenschaft */
            Name, /* Name der Eigenschaft */
            Eigenschaft /* Anbindung an die Eigenschaft */
        }

        public TBestelleigenschaft() : base(typeof(Columns)) {
        }

        public override string TableName => "tbestelleigenschaft";

        public long EigenschaftWert {
            get => GetInt64((int) Columns.EigenschaftWert);
            set => this[(int) Columns.EigenschaftWert] = value;
        }

        public long BestellPos {
            get => GetInt64((int) Columns.BestellPos);
            set => this[(int) Columns.BestellPos] = value;
        }

        public long Artikel {
            get => GetInt64((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }

        /// <summary>
        /// GetSingle yields a float, so the price keeps about seven significant digits.
        /// </summary>
        public float NettoPreis {
            get => GetSingle((int) Columns.NettoPreis);
            set => this[(int) Columns.NettoPreis] = value;
        }

        public string Wert {
            get => (string) this[(int) Columns.Wert];
            set => this[(int) Columns.Wert] = value;
        }

        public string Name {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public long Eigenschaft {
            get => GetInt64((int) Columns.Eigenschaft);
            set => this[(int) Columns.Eigenschaft] = value;
        }

        /// <summary>
        /// Each call pairs an enum index with its column name, so adding a column needs both a new
        /// enum member and a registration here.
        /// </summary>
        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.ID, @"kBestellEigenschaft");
            RegisterColumn((int) Columns.EigenschaftWert, @"kEigenschaftWert");
            RegisterColumn((int) Columns.BestellPos, @"kBestellPos");
            RegisterColumn((int) Columns.Artikel, @"kArtikel");
            RegisterColumn((int) Columns.NettoPreis, @"fNettoPreis");
            RegisterColumn((int) Columns.Wert, @"cWert");
            RegisterColumn((int) Columns.Name, @"cName");
            RegisterColumn((int) Columns.Eigenschaft, @"kEigenschaft");
        }
    }
}
