/*
 * Maps the tinetzahlungsinfo table. Each row holds payment details: bank name, BLZ and account
 * number, IBAN and BIC, card number, validity, CVV, card type and holder, plus references to an
 * InetBestellung, a Bestellung and a Shop. The class has no methods beyond the column mapping, so
 * reads and writes go through the typed properties, and RegisterColumns binds those properties to
 * the database columns.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Keeps HasId as inherited and registers kInetZahlungsInfo at index 0 as its id column.
    /// </summary>
    public sealed class TInetzahlungsinfo : WawiTable
    {
        public TInetzahlungsinfo() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tinetzahlungsinfo"; }
        }

        /// <summary>
        /// The three reference columns are read with GetInt32, while every text column is a direct
        /// string cast that returns null for a null value.
        /// </summary>
        public int InetBestellung
        {
            get { return GetInt32((int) Columns.InetBestellung); }
            set { this[(int) Columns.InetBestellung] = value; }
        }

        public string BankName
        {
            get { return (string) this[(int) Columns.BankName]; }
            set { this[(int) Columns.BankName] = value; }
        }

        public string BLZ
        {
            get { return (string) this[(int) Columns.BLZ]; }
            set { this[(int) Columns.BLZ] = value; }
        }

        public string KontoNr
        {
            get { return (string) this[(int) Columns.KontoNr]; }
            set { this[(int) Columns.KontoNr] = value; }
        }

        public string KartenNr
        {
            get { return (string) this[(int) Columns.KartenNr]; }
            set { this[(int) Columns.KartenNr] = value; }
        }

        /// <summary>
        /// Validity is stored as text and never parsed here, so its format is whatever was written.
        /// </summary>
        public string Gueltigkeit
        {
            get { return (string) this[(int) Columns.Gueltigkeit]; }
            set { this[(int) Columns.Gueltigkeit] = value; }
        }

        public string CVV
        {
            get { return (string) this[(int) Columns.CVV]; }
            set { this[(int) Columns.CVV] = value; }
        }

        public string KartenTyp
        {
            get { return (string) this[(int) Columns.KartenTyp]; }
            set { this[(int) Columns.KartenTyp] = value; }
        }

        public string Inhaber
        {
            get { return (string) this[(int) Columns.Inhaber]; }
            set { this[(int) Columns.Inhaber] = value; }
        }

        /// <summary>
        /// kBestellung is a separate column from kInetBestellung; setting one does not fill the
        /// other.
        /// </summary>
        public int Bestellung
        {
            get { return GetInt32((int) Columns.Bestellung); }
            set { this[(int) Columns.Bestellung] = value; }
        }

        public int Shop
        {
            get { return GetInt32((int) Columns.Shop); }
            set { this[(int) Columns.Shop] = value; }
        }

        public string IBAN
        {
            get { return (string) this[(int) Columns.IBAN]; }
            set { this[(int) Columns.IBAN] = value; }
        }

        public string BIC
        {
            get { return (string) this[(int) Columns.BIC]; }
            set { this[(int) Columns.BIC] = value; }
        }

        /// <summary>
        /// Member values are the slot indexes; IBAN and BIC sit at 12 and 13 after Shop, matching
        /// the order in RegisterColumns.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            InetBestellung = 1,
            BankName = 2,
            BLZ = 3,
            KontoNr = 4,
            KartenNr = 5,
            Gueltigkeit = 6,
            CVV = 7,
            KartenTyp = 8,
            Inhaber = 9,
            Bestellung = 10,
            Shop = 11,
            IBAN = 12,
            BIC = 13
        }

        /// <summary>
        /// Each index here must equal the Columns member of the same field; a mismatch would, for
        /// example, read kShop into another property.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kInetZahlungsInfo");
            RegisterColumn(1, "kInetBestellung");
            RegisterColumn(2, "cBankName");
            RegisterColumn(3, "cBLZ");
            RegisterColumn(4, "cKontoNr");
            RegisterColumn(5, "cKartenNr");
            RegisterColumn(6, "cGueltigkeit");
            RegisterColumn(7, "cCVV");
            RegisterColumn(8, "cKartenTyp");
            RegisterColumn(9, "cInhaber");
            RegisterColumn(10, "kBestellung");
            RegisterColumn(11, "kShop");
            RegisterColumn(12, "cIBAN");
            RegisterColumn(13, "cBIC");
        }
    }
}
