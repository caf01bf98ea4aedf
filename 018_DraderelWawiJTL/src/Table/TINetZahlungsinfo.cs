using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tinetzahlungsinfo
    /// </summary>
    public sealed class TInetzahlungsinfo : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TInetzahlungsinfo() : base(typeof(Columns)) { }

		/// <summary>
		/// Erstellt die Klasse aus den Zahlungsdaten.
		/// </summary>
		/// <param name="daten">Die Zahlungsdaten.</param>
		public TInetzahlungsinfo(ZahlungDaten daten) : base(typeof(Columns))
		{
			BankName = daten.Bank;
			KontoNr = daten.KontoNummer;
			BLZ = daten.Blz;
			Inhaber = daten.Inhaber;
			KartenTyp = daten.KartenTyp;
			KartenNr = daten.Kartennummer;
			Gueltigkeit = daten.Gueltigkeit;
			CVV = daten.CVV;
		}

		/// <summary>
		/// The name of the underlying table.
		/// </summary>
		/// <remarks>Warning: Case sensitive when using MySQL!</remarks>
		public override string TableName => "tinetzahlungsinfo";
        /// <summary>
        /// Gibt die ID des Internetzahlungseintrages zurück.
        /// </summary>
        public long InetBestellung
        {
            // Read as a 64-bit value, while the order and shop references below are read as 32-bit
            // integers.
            get => GetInt64((int)Columns.InetBestellung);
            set => this[(int)Columns.InetBestellung] = value;
        }
        /// <summary>
        /// Gibt den Namen der Bank zurück.
        /// </summary>
        public string BankName
        {
            get => (string)this[(int)Columns.BankName];
            set => this[(int)Columns.BankName] = value;
        }
        /// <summary>
        /// Gibt die Bankleitzahl zurück.
        /// </summary>
        public string BLZ
        {
            get => (string)this[(int)Columns.BLZ];
            set => this[(int)Columns.BLZ] = value;
        }
        /// <summary>
        /// Gibt die Kontonummer zurück.
        /// </summary>
        public string KontoNr
        {
            get => (string)this[(int)Columns.KontoNr];
            set => this[(int)Columns.KontoNr] = value;
        }
        /// <summary>
        /// Gibt die Kreditkartennummer zurück.
        /// </summary>
        public string KartenNr
        {
            get => (string)this[(int)Columns.KartenNr];
            set => this[(int)Columns.KartenNr] = value;
        }
        /// <summary>
        /// Gibt das Gültigkeitsdatum der Kreditkarte zurück.
        /// </summary>
        public string Gueltigkeit
        {
            get => (string)this[(int)Columns.Gueltigkeit];
            set => this[(int)Columns.Gueltigkeit] = value;
        }
        /// <summary>
        /// Gibt den CVV-Code der Kreditkarte zurück.
        /// </summary>
        public string CVV
        {
            get => (string)this[(int)Columns.CVV];
            set => this[(int)Columns.CVV] = value;
        }
        /// <summary>
        /// Gibt den Kreditkartentyp der Kreditkarte zurück.
        /// </summary>
        public string KartenTyp
        {
            get => (string)this[(int)Columns.KartenTyp];
            set => this[(int)Columns.KartenTyp] = value;
        }
        /// <summary>
        /// Gibt den Kontoinhaber zurück.
        /// </summary>
        public string Inhaber
        {
            get => (string)this[(int)Columns.Inhaber];
            set => this[(int)Columns.Inhaber] = value;
        }
        /// <summary>
        /// Gibt die ID der Bestellung zurück.
        /// </summary>
        public int Bestellung
        {
            get => GetInt32((int)Columns.Bestellung);
            set => this[(int)Columns.Bestellung] = value;
        }
        /// <summary>
        /// Gibt die ID des Shopsystems zurück.
        /// </summary>
        public int Shop
        {
            get => GetInt32((int)Columns.Shop);
            set => this[(int)Columns.Shop] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Each enum value is registered as the index of its database column. The enum and this
            // list must stay in step.
            RegisterColumn((int)Columns.ID, "kInetZahlungsInfo");
            RegisterColumn((int)Columns.InetBestellung, "kInetBestellung");
            RegisterColumn((int)Columns.BankName, "cBankName");
            RegisterColumn((int)Columns.BLZ, "cBLZ");
            RegisterColumn((int)Columns.KontoNr, "cKontoNr");
            RegisterColumn((int)Columns.KartenNr, "cKartenNr");
            RegisterColumn((int)Columns.Gueltigkeit, "cGueltigkeit");
            RegisterColumn((int)Columns.CVV, "cCVV");
            RegisterColumn((int)Columns.KartenTyp, "cKartenTyp");
            RegisterColumn((int)Columns.Inhaber, "cInhaber");
            RegisterColumn((int)Columns.Bestellung, "kBestellung");
            RegisterColumn((int)Columns.Shop, "kShop");
        }

        /// <summary>
        /// Columns from TInetzahlungsinfo
        /// </summary>
        public enum Columns : int
        {
            ID,
            InetBestellung,
            BankName,
            BLZ,
            KontoNr,
            KartenNr,
            Gueltigkeit,
            CVV,
            KartenTyp,
            Inhaber,
            Bestellung,
            Shop
        }
    }
}
