using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tKontodaten
    /// </summary>
    public sealed class TKontodaten : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TKontodaten() : base(typeof(Columns)) { }

		/// <summary>
		/// Erstellt die Klasse aus den Zahlungsdaten.
		/// </summary>
		/// <param name="daten">Die Zahlungsdaten.</param>
		public TKontodaten(ZahlungDaten daten) : base(typeof(Columns))
		{
			BankName = daten.Bank;
			KontoNr = daten.KontoNummer;
			BLZ = daten.Blz;
			IBAN = daten.IBAN;
			BIC = daten.BIC;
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
		public override string TableName => "tkontodaten";
        /// <summary>
        /// Gibt die ID des Kundens zurück.
        /// </summary>
        public long Kunde
        {
            // Customer and supplier are separate references on the same table, so one row can
            // belong to either side.
            get => GetInt64((int)Columns.Kunde);
            set => this[(int)Columns.Kunde] = value;
        }
        /// <summary>
        /// Gibt die ID des Lieferanten zurück.
        /// </summary>
        public long Lieferant
        {
            get => GetInt64((int)Columns.Lieferant);
            set => this[(int)Columns.Lieferant] = value;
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
        /// Gibt den IBAN-Code zurück.
        /// </summary>
        public string IBAN
        {
            get => (string)this[(int)Columns.IBAN];
            set => this[(int)Columns.IBAN] = value;
        }
        /// <summary>
        /// Gibt den BIC-Code zurück.
        /// </summary>
        public string BIC
        {
            get => (string)this[(int)Columns.BIC];
            set => this[(int)Columns.BIC] = value;
        }
        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // The primary key column is kKontoDaten. All other columns follow in enum order.
            RegisterColumn((int)Columns.ID, "kKontoDaten");
            RegisterColumn((int)Columns.Kunde, "kKunde");
            RegisterColumn((int)Columns.Lieferant, "kLieferant");
            RegisterColumn((int)Columns.BankName, "cBankName");
            RegisterColumn((int)Columns.BLZ, "cBLZ");
            RegisterColumn((int)Columns.KontoNr, "cKontoNr");
            RegisterColumn((int)Columns.KartenNr, "cKartenNr");
            RegisterColumn((int)Columns.Gueltigkeit, "cGueltigkeit");
            RegisterColumn((int)Columns.CVV, "cCVV");
            RegisterColumn((int)Columns.KartenTyp, "cKartenTyp");
            RegisterColumn((int)Columns.Inhaber, "cInhaber");
            RegisterColumn((int)Columns.IBAN, "cIBAN");
            RegisterColumn((int)Columns.BIC, "cBIC");
        }

        /// <summary>
        /// Columns from TKontoDaten
        /// </summary>
        public enum Columns : int
        {
            ID,
            Kunde,
            Lieferant,
            BankName,
            BLZ,
            KontoNr,
            KartenNr,
            Gueltigkeit,
            CVV,
            KartenTyp,
            Inhaber,
            IBAN,
            BIC
        }
    }
}
