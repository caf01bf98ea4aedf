/*
 * Maps the tfirma table, whose rows hold a company's name, address, contact, bank and tax details
 * along with further text fields. Every property reads or writes the value slot named by its
 * Columns member, and RegisterColumns ties each slot to a database column. GetPayPal loads one row
 * by its id and returns that company's PayPal address, or an empty string when the row, the value
 * or the query is missing or fails.
 */
using System;
using Draderel.Common.Database;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Unlike the language tables this class keeps HasId as inherited and registers its own kFirma
    /// column at index 0.
    /// </summary>
    public sealed class TFirma : WawiTable
    {
        public TFirma() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tfirma"; }
        }

        /// <summary>
        /// String properties cast the stored value directly, so a null value reads as null and
        /// callers must handle it themselves, as GetPayPal does with ??.
        /// </summary>
        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Unternehmer
        {
            get { return (string) this[(int) Columns.Unternehmer]; }
            set { this[(int) Columns.Unternehmer] = value; }
        }

        public string Strasse
        {
            get { return (string) this[(int) Columns.Strasse]; }
            set { this[(int) Columns.Strasse] = value; }
        }

        /// <summary>
        /// The postal code is held as a string, so a value with leading zeros such as "01067" keeps
        /// them.
        /// </summary>
        public string PLZ
        {
            get { return (string) this[(int) Columns.PLZ]; }
            set { this[(int) Columns.PLZ] = value; }
        }

        public string Ort
        {
            get { return (string) this[(int) Columns.Ort]; }
            set { this[(int) Columns.Ort] = value; }
        }

        /// <summary>
        /// Land and LandISO are separate columns; setting one leaves the other unchanged.
        /// </summary>
        public string Land
        {
            get { return (string) this[(int) Columns.Land]; }
            set { this[(int) Columns.Land] = value; }
        }

        public string Tel
        {
            get { return (string) this[(int) Columns.Tel]; }
            set { this[(int) Columns.Tel] = value; }
        }

        public string Fax
        {
            get { return (string) this[(int) Columns.Fax]; }
            set { this[(int) Columns.Fax] = value; }
        }

        public string EMail
        {
            get { return (string) this[(int) Columns.EMail]; }
            set { this[(int) Columns.EMail] = value; }
        }

        public string WWW
        {
            get { return (string) this[(int) Columns.WWW]; }
            set { this[(int) Columns.WWW] = value; }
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

        public string Bank
        {
            get { return (string) this[(int) Columns.Bank]; }
            set { this[(int) Columns.Bank] = value; }
        }

        public string SteuerNr
        {
            get { return (string) this[(int) Columns.SteuerNr]; }
            set { this[(int) Columns.SteuerNr] = value; }
        }

        /// <summary>
        /// Kept as raw text like Aktiv below; nothing in this class interprets its value.
        /// </summary>
        public string Inet
        {
            get { return (string) this[(int) Columns.Inet]; }
            set { this[(int) Columns.Inet] = value; }
        }

        public string IntrashipKdNr
        {
            get { return (string) this[(int) Columns.IntrashipKdNr]; }
            set { this[(int) Columns.IntrashipKdNr] = value; }
        }

        public string UPSKdNr
        {
            get { return (string) this[(int) Columns.UPSKdNr]; }
            set { this[(int) Columns.UPSKdNr] = value; }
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

        public string KopfGrafik
        {
            get { return (string) this[(int) Columns.KopfGrafik]; }
            set { this[(int) Columns.KopfGrafik] = value; }
        }

        public string Fusszeile
        {
            get { return (string) this[(int) Columns.Fusszeile]; }
            set { this[(int) Columns.Fusszeile] = value; }
        }

        public string KontoInhaber
        {
            get { return (string) this[(int) Columns.KontoInhaber]; }
            set { this[(int) Columns.KontoInhaber] = value; }
        }

        /// <summary>
        /// TEigenschaftwert.Convert decodes its own Aktiv text with TextUtils.DecodeBool, but this
        /// class returns the raw string.
        /// </summary>
        public string Aktiv
        {
            get { return (string) this[(int) Columns.Aktiv]; }
            set { this[(int) Columns.Aktiv] = value; }
        }

        public string GlaeubigerID
        {
            get { return (string) this[(int) Columns.GlaeubigerID]; }
            set { this[(int) Columns.GlaeubigerID] = value; }
        }

        public string LandISO
        {
            get { return (string) this[(int) Columns.LandISO]; }
            set { this[(int) Columns.LandISO] = value; }
        }

        /// <summary>
        /// This is the only column that GetPayPal below reads.
        /// </summary>
        public string PayPalEMail
        {
            get { return (string) this[(int) Columns.PayPalEMail]; }
            set { this[(int) Columns.PayPalEMail] = value; }
        }

        /// <summary>
        /// ID has no property of its own; the other members run from 1 to 26 in the same order as
        /// RegisterColumns. Adding a column takes a new member, a property and a RegisterColumn
        /// call, all with the same index.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            Name = 1,
            Unternehmer = 2,
            Strasse = 3,
            PLZ = 4,
            Ort = 5,
            Land = 6,
            Tel = 7,
            Fax = 8,
            EMail = 9,
            WWW = 10,
            BLZ = 11,
            KontoNr = 12,
            Bank = 13,
            SteuerNr = 14,
            Inet = 15,
            IntrashipKdNr = 16,
            UPSKdNr = 17,
            IBAN = 18,
            BIC = 19,
            KopfGrafik = 20,
            Fusszeile = 21,
            KontoInhaber = 22,
            Aktiv = 23,
            GlaeubigerID = 24,
            LandISO = 25,
            PayPalEMail = 26
        }

        /// <summary>
        /// Registers all 27 slot indexes, 0 to 26; the name at each index is the database column
        /// that slot reads and writes.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kFirma");
            RegisterColumn(1, "cName");
            RegisterColumn(2, "cUnternehmer");
            RegisterColumn(3, "cStrasse");
            RegisterColumn(4, "cPLZ");
            RegisterColumn(5, "cOrt");
            RegisterColumn(6, "cLand");
            RegisterColumn(7, "cTel");
            RegisterColumn(8, "cFax");
            RegisterColumn(9, "cEMail");
            RegisterColumn(10, "cWWW");
            RegisterColumn(11, "cBLZ");
            RegisterColumn(12, "cKontoNr");
            RegisterColumn(13, "cBank");
            RegisterColumn(14, "cSteuerNr");
            RegisterColumn(15, "cInet");
            RegisterColumn(16, "cIntrashipKdNr");
            RegisterColumn(17, "cUPSKdNr");
            RegisterColumn(18, "cIBAN");
            RegisterColumn(19, "cBIC");
            RegisterColumn(20, "cKopfGrafik");
            RegisterColumn(21, "cFusszeile");
            RegisterColumn(22, "cKontoInhaber");
            RegisterColumn(23, "cAktiv");
            RegisterColumn(24, "cGlaeubigerID");
            RegisterColumn(25, "cLandISO");
            RegisterColumn(26, "cPayPalEMail");
        }

        /// <summary>
        /// Returns the PayPal address of the company whose kFirma equals the given id; the result
        /// is never null.
        /// </summary>
        public static string GetPayPal(DatabaseConnector wawi, int kFirma)
        {
            try
            {
                // A missing company comes back as null, and the next line handles that case.
                var firma = wawi.Select<TFirma>()
                    .Where(Columns.ID, kFirma)
                    .ExecuteFirst();

                // A missing row and a null column both become an empty string: firma null gives
                // "", and a firma whose PayPalEMail is null also gives "".
                return firma != null ? firma.PayPalEMail ?? string.Empty : string.Empty;
            }
            catch (Exception e)
            {
                // Database errors are logged and also end in the empty string, so callers cannot
                // tell a failure from a company without an address.
                Log.Warning(e);
            }

            return string.Empty;
        }
    }
}
