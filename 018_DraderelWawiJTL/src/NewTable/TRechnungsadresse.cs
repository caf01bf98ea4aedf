/*
 * Maps rows of the trechnungsadresse table to typed properties and turns one row into a Kunde with
 * a nested Adresse. The Columns enum gives each column an index, RegisterColumns binds those
 * indexes to database column names, and every property reads or writes through the base indexer by
 * that index. GetKunde goes from an order to its invoice address row and then calls Convert, so
 * callers get a Kunde object even when the order or the address row is not found.
 */
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TRechnungsadresse : WawiTable, ITransformable<Kunde>
    {
        #region Table

        /// <summary>
        /// The Columns enum type is handed to the base class, and the index-based accessors below
        /// rely on that same enum.
        /// </summary>
        public TRechnungsadresse() : base(typeof (Columns))
        {
        }

        public override string TableName => "trechnungsadresse";

        /// <summary>
        /// A member's position is its column index, shared by the properties and by
        /// RegisterColumns, so inserting a member in the middle shifts every later index. ID has no
        /// typed property in this class.
        /// </summary>
        public enum Columns
        {
            // Id der Rechnungsadresse
            ID,

            // Id des Kunden
            Kunde,

            // Firma auf Rechnungsadresse
            Firma,

            // Anrede
            Anrede,

            // Akademischer Titel
            Titel,

            // Vornamen
            Vorname,

            // Nachname
            Name,

            // Strasse in ein oder zwei Zeilen
            Strasse,

            // Postleitzahl
            PLZ,

            // Ort
            Ort,

            // Land
            Land,

            // Telefon
            Tel,

            // Zusatz
            Zusatz,

            // AdressZusatz
            AdressZusatz,

            // PostID
            PostID,

            // Mobiltelefon
            Mobil,

            // Mail
            Mail,

            // Fax
            Fax,

            // Bundesland
            Bundesland,

            // ISO
            ISO,

            // KundenNr
            KundenNr,

            // Zu Haenden von
            ZHaenden,
        }

        /// <summary>
        /// The customer key is read through GetInt32, while the text properties below cast the raw
        /// indexer value directly to string.
        /// </summary>
        public int Kunde
        {
            get { return GetInt32((int) Columns.Kunde); }
            set { this[(int) Columns.Kunde] = value; }
        }

        /// <summary>
        /// Each string property follows one pattern: the getter casts whatever the indexer holds
        /// for its index, and the setter stores the value unchanged. Unlike TShop.Name, there is no
        /// length cut.
        /// </summary>
        public string Firma
        {
            get { return (string) this[(int) Columns.Firma]; }
            set { this[(int) Columns.Firma] = value; }
        }

        public string Anrede
        {
            get { return (string) this[(int) Columns.Anrede]; }
            set { this[(int) Columns.Anrede] = value; }
        }

        public string Titel
        {
            get { return (string) this[(int) Columns.Titel]; }
            set { this[(int) Columns.Titel] = value; }
        }

        public string Vorname
        {
            get { return (string) this[(int) Columns.Vorname]; }
            set { this[(int) Columns.Vorname] = value; }
        }

        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public string Strasse
        {
            get { return (string) this[(int) Columns.Strasse]; }
            set { this[(int) Columns.Strasse] = value; }
        }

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

        public string Zusatz
        {
            get { return (string) this[(int) Columns.Zusatz]; }
            set { this[(int) Columns.Zusatz] = value; }
        }

        public string AdressZusatz
        {
            get { return (string) this[(int) Columns.AdressZusatz]; }
            set { this[(int) Columns.AdressZusatz] = value; }
        }

        public string PostID
        {
            get { return (string) this[(int) Columns.PostID]; }
            set { this[(int) Columns.PostID] = value; }
        }

        public string Mobil
        {
            get { return (string) this[(int) Columns.Mobil]; }
            set { this[(int) Columns.Mobil] = value; }
        }

        public string Mail
        {
            get { return (string) this[(int) Columns.Mail]; }
            set { this[(int) Columns.Mail] = value; }
        }

        public string Fax
        {
            get { return (string) this[(int) Columns.Fax]; }
            set { this[(int) Columns.Fax] = value; }
        }

        public string Bundesland
        {
            get { return (string) this[(int) Columns.Bundesland]; }
            set { this[(int) Columns.Bundesland] = value; }
        }

        public string ISO
        {
            get { return (string) this[(int) Columns.ISO]; }
            set { this[(int) Columns.ISO] = value; }
        }

        public string KundenNr
        {
            get { return (string) this[(int) Columns.KundenNr]; }
            set { this[(int) Columns.KundenNr] = value; }
        }

        public string ZHaenden
        {
            get { return (string) this[(int) Columns.ZHaenden]; }
            set { this[(int) Columns.ZHaenden] = value; }
        }

        /// <summary>
        /// Binds each enum index to its physical column name. The k-prefixed names back the integer
        /// key columns and the c-prefixed names back the text columns. Every Columns member is
        /// registered here, so a new member needs a matching line.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kRechnungsAdresse");
            RegisterColumn((int) Columns.Kunde, "kKunde");
            RegisterColumn((int) Columns.Firma, "cFirma");
            RegisterColumn((int) Columns.Anrede, "cAnrede");
            RegisterColumn((int) Columns.Titel, "cTitel");
            RegisterColumn((int) Columns.Vorname, "cVorname");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Strasse, "cStrasse");
            RegisterColumn((int) Columns.PLZ, "cPLZ");
            RegisterColumn((int) Columns.Ort, "cOrt");
            RegisterColumn((int) Columns.Land, "cLand");
            RegisterColumn((int) Columns.Tel, "cTel");
            RegisterColumn((int) Columns.Zusatz, "cZusatz");
            RegisterColumn((int) Columns.AdressZusatz, "cAdressZusatz");
            RegisterColumn((int) Columns.PostID, "cPostID");
            RegisterColumn((int) Columns.Mobil, "cMobil");
            RegisterColumn((int) Columns.Mail, "cMail");
            RegisterColumn((int) Columns.Fax, "cFax");
            RegisterColumn((int) Columns.Bundesland, "cBundesland");
            RegisterColumn((int)Columns.ISO, "cISO");
            RegisterColumn((int)Columns.KundenNr, "cKundenNr");
            RegisterColumn((int)Columns.ZHaenden, "cZHaenden");
        }

        #endregion

        /// <summary>
        /// Looks up the invoice address by the kRechnungsAdresse of the order with the WawiId, not
        /// a row keyed by customer.
        /// </summary>
        public static Kunde GetKunde(DatabaseConnector wawi, Bestellung bestellung)
        {
            // Finds the order row by the order's WawiId. When no row exists, tBestellung is null
            // and the address query is skipped.
            var tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiId).ExecuteFirst();
            // The address is chosen by the order's RechnungsAdresse value compared against the ID
            // column, so the row's own kKunde plays no part in the lookup.
            var tRechnungsadresses = tBestellung == null ? null :
                wawi.Select<TRechnungsadresse>()
                    .Where(Columns.ID, tBestellung.RechnungsAdresse)
                    .ExecuteFirst();

            // A missing order or a missing address falls back to a fresh TRechnungsadresse, so
            // Convert still runs and the method returns a Kunde instead of null.
            var tRechnungsadresse = tRechnungsadresses ?? new TRechnungsadresse();

            return tRechnungsadresse.Convert();
        }

        /// <summary>
        /// Copies the row into the exchange model. Name becomes Nachname, Tel becomes Telefon, Mail
        /// becomes Email and AdressZusatz becomes the address Anmerkung. Land text is resolved
        /// through Land.GetLand, while Bundesland is copied as plain text. Titel, Zusatz, PostID,
        /// Fax, ISO, ZHaenden and the Kunde key are not carried over.
        /// </summary>
        public Kunde Convert()
        {
            return new Kunde
            {
                Firma = this.Firma,
                Anrede = this.Anrede,
                Vorname = this.Vorname,
                Nachname = this.Name,
                Telefon = this.Tel,
                Email = this.Mail,
                Kundennummer = this.KundenNr,
                Mobil = this.Mobil,

                Adresse = new Adresse
                {
                    Anmerkung = this.AdressZusatz,
                    Straße = this.Strasse,
                    Ort = this.Ort,
                    PLZ = this.PLZ,
                    Bundesland = this.Bundesland,
                    Land = Draderel.Common.Interface.Land.GetLand(this.Land)
                }
            };
        }
    }
}
