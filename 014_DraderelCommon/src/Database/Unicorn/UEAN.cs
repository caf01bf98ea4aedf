/*
 * Maps tEAN rows that hold an EAN code with a sync flag and product master data: MPN,
 * manufacturer, name, short and long description, and attributes. All properties are public
 * read-write, so callers fill and read rows directly through the column indexer. Sync is the only
 * column stored through the string-bool helpers instead of a direct cast.
 */
namespace Draderel.Common.Database.Unicorn
{
    public sealed class UEAN : UnicornTable
    {
        #region Enums

        public enum Columns
        {
            ID,

            EAN,
            Sync,
            MPN,
            Hersteller,
            Produktbezeichnung,
            Kurzbeschreibung,
            Langbeschreibung,
            Attribute,
            /// <summary>
            /// Ean is an alias for EAN and addresses the same index 1, so it adds no column.
            /// </summary>
            Ean = EAN,
        }

        #endregion

        public UEAN() : base(typeof(UEAN.Columns)) { }

        public override string TableName => "tEAN";

        #region Columns

        public string EAN { get { return (string)this[(int)Columns.EAN]; } set { this[(int)Columns.EAN] = value; } }
        /// <summary>
        /// Sync is read and written through DecodeStringBool and EncodeStringBool, not a direct
        /// bool cast like the other tables' flags.
        /// </summary>
        public bool Sync { get { return this.DecodeStringBool((int)Columns.Sync); } set { this.EncodeStringBool((int)Columns.Sync, value); } }
        public string MPN { get { return (string)this[(int)Columns.MPN]; } set { this[(int)Columns.MPN] = value; } }
        public string Hersteller { get { return (string)this[(int)Columns.Hersteller]; } set { this[(int)Columns.Hersteller] = value; } }
        public string Produktbezeichnung { get { return (string)this[(int)Columns.Produktbezeichnung]; } set { this[(int)Columns.Produktbezeichnung] = value; } }
        public string Kurzbeschreibung { get { return (string)this[(int)Columns.Kurzbeschreibung]; } set { this[(int)Columns.Kurzbeschreibung] = value; } }
        public string Langbeschreibung { get { return (string)this[(int)Columns.Langbeschreibung]; } set { this[(int)Columns.Langbeschreibung] = value; } }
        public string Attribute { get { return (string)this[(int)Columns.Attribute]; } set { this[(int)Columns.Attribute] = value; } }

        #endregion

        /// <summary>
        /// The EAN property lives in column kEAN at index 1. The indexes 0 to 8 follow the Columns
        /// enum order.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kId");
            RegisterColumn(1, "kEAN");
            RegisterColumn(2, "bSync");
            RegisterColumn(3, "cMPN");
            RegisterColumn(4, "cHersteller");
            RegisterColumn(5, "cProduktbezeichnung");
            RegisterColumn(6, "cKurzbeschreibung");
            RegisterColumn(7, "cLangbeschreibung");
            RegisterColumn(8, "cAttribute");
        }
    }
}
