namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The table x sell.</summary>
    public sealed class TXSell : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TXSell"/> class.</summary>
        public TXSell()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tXSell";

        /// <summary>Gets or sets the k artikel.</summary>
        public int Artikel
        {
            get => GetInt32((int)Columns.Artikel);
            set => this[(int)Columns.Artikel] = value;
        }

        /// <summary>Gets or sets the k x sell artikel.</summary>
        public int XSellArtikel
        {
            get => GetInt32((int)Columns.XSellArtikel);
            set => this[(int)Columns.XSellArtikel] = value;
        }

        /// <summary>Gets or sets the k x sell gruppe.</summary>
        public int XSellGruppe
        {
            get => GetInt32((int)Columns.XSellGruppe);
            set => this[(int)Columns.XSellGruppe] = value;
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The k id.</summary>
            ID,

            /// <summary>The k artikel.</summary>
            Artikel,

            /// <summary>The k x sell artikel.</summary>
            XSellArtikel,

            /// <summary>The k x sell gruppe.</summary>
            XSellGruppe
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            this.RegisterColumn((int)Columns.ID, "kXSell"); // PK
            // Each row links one article to a cross-sell article within a cross-sell group.
            this.RegisterColumn((int)Columns.Artikel, "kArtikel");
            this.RegisterColumn((int)Columns.XSellArtikel, "kXSellArtikel");
            this.RegisterColumn((int)Columns.XSellGruppe, "kXSellGruppe");
        }
    }
}
