namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The lager platz table object.</summary>
    public sealed class TWarenLagerPlatzArtikel : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TWarenLagerPlatzArtikel"/> class.</summary>
        public TWarenLagerPlatzArtikel()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tWarenLagerPlatzArtikel";

        /// <summary>Gets or sets the artikel.</summary>
        public int Artikel
        {
            get => GetInt32((int)Columns.Artikel);
            set => this[(int)Columns.Artikel] = value;
        }

        /// <summary>Gets or sets the anzahl.</summary>
        public decimal Anzahl
        {
            get => GetDecimal((int)Columns.Anzahl);
            set => this[(int)Columns.Anzahl] = value;
        }

        /// <summary>Gets or sets the kommentar 1.</summary>
        public string Kommentar_1
        {
            get => (string)this[(int)Columns.Kommentar_1];
            set => this[(int)Columns.Kommentar_1] = value;
        }

        /// <summary>Gets or sets the kommentar 2.</summary>
        public string Kommentar_2
        {
            get => (string)this[(int)Columns.Kommentar_2];
            set => this[(int)Columns.Kommentar_2] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.ID, "kWarenLagerPlatz");
            // The first registered column is kWarenLagerPlatz, so Id here holds the storage place
            // key, and several articles can share the same Id.
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            // The quantity is a decimal, so fractional stock amounts are possible.
            RegisterColumn((int)Columns.Anzahl, "fAnzahl");
            RegisterColumn((int)Columns.Kommentar_1, "cKommentar_1");
            RegisterColumn((int)Columns.Kommentar_2, "cKommentar_2");
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            ID,

            /// <summary>The artikel.</summary>
            Artikel,

            /// <summary>The anzahl.</summary>
            Anzahl,

            /// <summary>The kommentar 1.</summary>
            Kommentar_1,

            /// <summary>The kommentar 2.</summary>
            Kommentar_2
        }
    }
}
