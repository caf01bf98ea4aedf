/*
 * Maps rows of tkonfigitempreis onto typed properties, reading through WawiTable's typed getters
 * and writing through the indexer by Columns value. Unlike TKonfigitem, no ID member is
 * registered: Konfigitem has index 0, and RegisterColumns binds it to kKonfigitem.
 */
namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKonfigitempreis : WawiTable
    {
        public TKonfigitempreis() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tkonfigitempreis"; }
        }

        public int Konfigitem
        {
            get { return GetInt32((int)Columns.Konfigitem); }
            set { this[(int)Columns.Konfigitem] = value; }
        }

        public int Kundengruppe
        {
            get { return GetInt32((int)Columns.Kundengruppe); }
            set { this[(int)Columns.Kundengruppe] = value; }
        }

        public int Steuerklasse
        {
            get { return GetInt32((int)Columns.Steuerklasse); }
            set { this[(int)Columns.Steuerklasse] = value; }
        }

        /// <summary>
        /// Preis is the only non-integer column here and is read as double through GetDouble. Typ
        /// is the only byte.
        /// </summary>
        public double Preis
        {
            get { return GetDouble((int)Columns.Preis); }
            set { this[(int)Columns.Preis] = value; }
        }

        public int Shop
        {
            get { return GetInt32((int)Columns.Shop); }
            set { this[(int)Columns.Shop] = value; }
        }

        public byte Typ
        {
            get { return GetByte((int)Columns.Typ); }
            set { this[(int)Columns.Typ] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Konfigitem, "kKonfigitem");
            RegisterColumn((int)Columns.Kundengruppe, "kKundengruppe");
            RegisterColumn((int)Columns.Steuerklasse, "kSteuerklasse");
            RegisterColumn((int)Columns.Preis, "fPreis");
            RegisterColumn((int)Columns.Shop, "kShop");
            RegisterColumn((int)Columns.Typ, "nTyp");
        }

        /// <summary>
        /// Implicit values 0 to 5. Each is bound once in RegisterColumns to the k, f or n prefixed
        /// column with the same name.
        /// </summary>
        public enum Columns
        {
            Konfigitem,
            Kundengruppe,
            Steuerklasse,
            Preis,
            Shop,
            Typ
        }
    }
}
