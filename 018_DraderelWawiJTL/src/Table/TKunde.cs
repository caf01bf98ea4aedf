/*
 * Maps rows of the tkunde table onto typed properties. Strings and the nullable Erstellt date are
 * cast straight from the indexer, while numbers go through WawiTable's typed getters; every setter
 * writes through the indexer by Columns value. RegisterColumns binds each member except ID to the
 * column with its own name behind a one-letter prefix. The property types follow that prefix: c is
 * string, k is int or long, n is byte or int, f is float and d is the date.
 */
using System;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKunde : WawiTable
    {
        /// <summary>
        /// The base class gets typeof(Columns). None of the properties below exposes ID; it appears
        /// only in the enum and the registration.
        /// </summary>
        public TKunde() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tkunde"; }
        }

        /// <summary>
        /// InetKunde and KundenKategorie are read with GetInt64, while the other k-prefixed keys
        /// (Buyer, KundenGruppe, Sprache, Zahlungsart) use GetInt32.
        /// </summary>
        public long InetKunde
        {
            get { return GetInt64((int)Columns.InetKunde); }
            set { this[(int)Columns.InetKunde] = value; }
        }

        public long KundenKategorie
        {
            get { return GetInt64((int)Columns.KundenKategorie); }
            set { this[(int)Columns.KundenKategorie] = value; }
        }

        /// <summary>
        /// The string getters cast the indexer value directly. A null stays null, and a stored
        /// value of any other type throws InvalidCastException instead of being converted.
        /// </summary>
        public string KundenNr
        {
            get { return (string)this[(int)Columns.KundenNr]; }
            set { this[(int)Columns.KundenNr] = value; }
        }

        public string Firma
        {
            get { return (string)this[(int)Columns.Firma]; }
            set { this[(int)Columns.Firma] = value; }
        }

        public string Anrede
        {
            get { return (string)this[(int)Columns.Anrede]; }
            set { this[(int)Columns.Anrede] = value; }
        }

        public string Titel
        {
            get { return (string)this[(int)Columns.Titel]; }
            set { this[(int)Columns.Titel] = value; }
        }

        public string Vorname
        {
            get { return (string)this[(int)Columns.Vorname]; }
            set { this[(int)Columns.Vorname] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public string Strasse
        {
            get { return (string)this[(int)Columns.Strasse]; }
            set { this[(int)Columns.Strasse] = value; }
        }

        public string PLZ
        {
            get { return (string)this[(int)Columns.PLZ]; }
            set { this[(int)Columns.PLZ] = value; }
        }

        public string Ort
        {
            get { return (string)this[(int)Columns.Ort]; }
            set { this[(int)Columns.Ort] = value; }
        }

        public string Land
        {
            get { return (string)this[(int)Columns.Land]; }
            set { this[(int)Columns.Land] = value; }
        }

        public string Tel
        {
            get { return (string)this[(int)Columns.Tel]; }
            set { this[(int)Columns.Tel] = value; }
        }
        public string Fax
        {
            get { return (string)this[(int)Columns.Fax]; }
            set { this[(int)Columns.Fax] = value; }
        }
        public string EMail
        {
            get { return (string)this[(int)Columns.EMail]; }
            set { this[(int)Columns.EMail] = value; }
        }
        public string Anmerkung
        {
            get { return (string)this[(int)Columns.Anmerkung]; }
            set { this[(int)Columns.Anmerkung] = value; }
        }

        /// <summary>
        /// Erstellt is unboxed to DateTime?, so a null from the indexer comes back as null rather
        /// than a default date. It is the only column registered with a d prefix.
        /// </summary>
        public DateTime? Erstellt
        {
            get { return (DateTime?)this[(int)Columns.Erstellt]; }
            set { this[(int)Columns.Erstellt] = value; }
        }

        /// <summary>
        /// Aktiv, Haendler, Newsletter, Sperre and KassenKunde are exposed as plain strings with no
        /// decoding, unlike the bool flags that TKonfigitem decodes through DecodeIntBool.
        /// </summary>
        public string Aktiv
        {
            get { return (string)this[(int)Columns.Aktiv]; }
            set { this[(int)Columns.Aktiv] = value; }
        }

        public string Mobil
        {
            get { return (string)this[(int)Columns.Mobil]; }
            set { this[(int)Columns.Mobil] = value; }
        }

        public string Haendler
        {
            get { return (string)this[(int)Columns.Haendler]; }
            set { this[(int)Columns.Haendler] = value; }
        }

        /// <summary>
        /// Rabatt is the only float column, read through GetSingle from fRabatt.
        /// </summary>
        public float Rabatt
        {
            get { return GetSingle((int)Columns.Rabatt); }
            set { this[(int)Columns.Rabatt] = value; }
        }

        public string USTID
        {
            get { return (string)this[(int)Columns.USTID]; }
            set { this[(int)Columns.USTID] = value; }
        }

        public string Newsletter
        {
            get { return (string)this[(int)Columns.Newsletter]; }
            set { this[(int)Columns.Newsletter] = value; }
        }

        public string Zusatz
        {
            get { return (string)this[(int)Columns.Zusatz]; }
            set { this[(int)Columns.Zusatz] = value; }
        }

        public string ZHaenden
        {
            get { return (string)this[(int)Columns.ZHaenden]; }
            set { this[(int)Columns.ZHaenden] = value; }
        }

        public string EbayName
        {
            get { return (string)this[(int)Columns.EbayName]; }
            set { this[(int)Columns.EbayName] = value; }
        }

        /// <summary>
        /// Buyer is read with GetInt32 from kBuyer, half the width of InetKunde.
        /// </summary>
        public int Buyer
        {
            get { return GetInt32((int)Columns.Buyer); }
            set { this[(int)Columns.Buyer] = value; }
        }

        public string AdressZusatz
        {
            get { return (string)this[(int)Columns.AdressZusatz]; }
            set { this[(int)Columns.AdressZusatz] = value; }
        }

        /// <summary>
        /// Geburtstag is registered as cGeburtstag and kept as a string. Unlike Erstellt, nothing
        /// here turns it into a date.
        /// </summary>
        public string Geburtstag
        {
            get { return (string)this[(int)Columns.Geburtstag]; }
            set { this[(int)Columns.Geburtstag] = value; }
        }

        public string WWW
        {
            get { return (string)this[(int)Columns.WWW]; }
            set { this[(int)Columns.WWW] = value; }
        }

        public string Sperre
        {
            get { return (string)this[(int)Columns.Sperre]; }
            set { this[(int)Columns.Sperre] = value; }
        }

        public string PostID
        {
            get { return (string)this[(int)Columns.PostID]; }
            set { this[(int)Columns.PostID] = value; }
        }

        /// <summary>
        /// KundenGruppe holds the kKundenGruppe value as int, the same column name that
        /// TKundenGruppe registers as its ID.
        /// </summary>
        public int KundenGruppe
        {
            get { return GetInt32((int)Columns.KundenGruppe); }
            set { this[(int)Columns.KundenGruppe] = value; }
        }

        /// <summary>
        /// Drittland is the one byte column, read with GetByte from nDrittland. Zahlungsziel,
        /// Debitorennr and Kreditlimit are also n-prefixed but are read as int.
        /// </summary>
        public byte Drittland
        {
            get { return GetByte((int)Columns.Drittland); }
            set { this[(int)Columns.Drittland] = value; }
        }

        public int Zahlungsziel
        {
            get { return GetInt32((int)Columns.Zahlungsziel); }
            set { this[(int)Columns.Zahlungsziel] = value; }
        }

        /// <summary>
        /// Sprache is the kSprache value as int, the same column name TKonfigitemsprache filters on
        /// in GetLanguage.
        /// </summary>
        public int Sprache
        {
            get { return GetInt32((int)Columns.Sprache); }
            set { this[(int)Columns.Sprache] = value; }
        }

        /// <summary>
        /// ISO and Land are separate string columns. Neither property checks or derives one from
        /// the other.
        /// </summary>
        public string ISO
        {
            get { return (string)this[(int)Columns.ISO]; }
            set { this[(int)Columns.ISO] = value; }
        }

        public string Bundesland
        {
            get { return (string)this[(int)Columns.Bundesland]; }
            set { this[(int)Columns.Bundesland] = value; }
        }

        public string Herkunft
        {
            get { return (string)this[(int)Columns.Herkunft]; }
            set { this[(int)Columns.Herkunft] = value; }
        }

        public string KassenKunde
        {
            get { return (string)this[(int)Columns.KassenKunde]; }
            set { this[(int)Columns.KassenKunde] = value; }
        }

        public string Status
        {
            get { return (string)this[(int)Columns.Status]; }
            set { this[(int)Columns.Status] = value; }
        }

        public string HRNr
        {
            get { return (string)this[(int)Columns.HRNr]; }
            set { this[(int)Columns.HRNr] = value; }
        }

        public int Zahlungsart
        {
            get { return GetInt32((int)Columns.Zahlungsart); }
            set { this[(int)Columns.Zahlungsart] = value; }
        }

        public int Debitorennr
        {
            get { return GetInt32((int)Columns.Debitorennr); }
            set { this[(int)Columns.Debitorennr] = value; }
        }

        public string SteuerNr
        {
            get { return (string)this[(int)Columns.SteuerNr]; }
            set { this[(int)Columns.SteuerNr] = value; }
        }

        public int Kreditlimit
        {
            get { return GetInt32((int)Columns.Kreditlimit); }
            set { this[(int)Columns.Kreditlimit] = value; }
        }

        /// <summary>
        /// ID is bound to kKunde, the only member whose column is not its own name behind a prefix.
        /// There are 47 registrations in all, and KKunde is not among them.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKunde");
            RegisterColumn((int)Columns.InetKunde, "kInetKunde");
            RegisterColumn((int)Columns.KundenKategorie, "kKundenKategorie");
            RegisterColumn((int)Columns.KundenNr, "cKundenNr");
            RegisterColumn((int)Columns.Firma, "cFirma");
            RegisterColumn((int)Columns.Anrede, "cAnrede");
            RegisterColumn((int)Columns.Titel, "cTitel");
            RegisterColumn((int)Columns.Vorname, "cVorname");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Strasse, "cStrasse");
            RegisterColumn((int)Columns.PLZ, "cPLZ");
            RegisterColumn((int)Columns.Ort, "cOrt");
            RegisterColumn((int)Columns.Land, "cLand");
            RegisterColumn((int)Columns.Tel, "cTel");
            RegisterColumn((int)Columns.Fax, "cFax");
            RegisterColumn((int)Columns.EMail, "cEMail");
            RegisterColumn((int)Columns.Anmerkung, "cAnmerkung");
            RegisterColumn((int)Columns.Erstellt, "dErstellt");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
            RegisterColumn((int)Columns.Mobil, "cMobil");
            RegisterColumn((int)Columns.Haendler, "cHaendler");
            RegisterColumn((int)Columns.Rabatt, "fRabatt");
            RegisterColumn((int)Columns.USTID, "cUSTID");
            RegisterColumn((int)Columns.Newsletter, "cNewsletter");
            RegisterColumn((int)Columns.Zusatz, "cZusatz");
            RegisterColumn((int)Columns.ZHaenden, "cZHaenden");
            RegisterColumn((int)Columns.EbayName, "cEbayName");
            RegisterColumn((int)Columns.Buyer, "kBuyer");
            RegisterColumn((int)Columns.AdressZusatz, "cAdressZusatz");
            RegisterColumn((int)Columns.Geburtstag, "cGeburtstag");
            RegisterColumn((int)Columns.WWW, "cWWW");
            RegisterColumn((int)Columns.Sperre, "cSperre");
            RegisterColumn((int)Columns.PostID, "cPostID");
            RegisterColumn((int)Columns.KundenGruppe, "kKundenGruppe");
            RegisterColumn((int)Columns.Drittland, "nDrittland");
            RegisterColumn((int)Columns.Zahlungsziel, "nZahlungsziel");
            RegisterColumn((int)Columns.Sprache, "kSprache");
            RegisterColumn((int)Columns.ISO, "cISO");
            RegisterColumn((int)Columns.Bundesland, "cBundesland");
            RegisterColumn((int)Columns.Herkunft, "cHerkunft");
            RegisterColumn((int)Columns.KassenKunde, "cKassenKunde");
            RegisterColumn((int)Columns.Status, "cStatus");
            RegisterColumn((int)Columns.HRNr, "cHRNr");
            RegisterColumn((int)Columns.Zahlungsart, "kZahlungsart");
            RegisterColumn((int)Columns.Debitorennr, "nDebitorennr");
            RegisterColumn((int)Columns.SteuerNr, "cSteuerNr");
            RegisterColumn((int)Columns.Kreditlimit, "nKreditlimit");
        }

        /// <summary>
        /// Values run implicitly from 0 (ID) to 46 (Kreditlimit). Inserting a member before the end
        /// renumbers every column after it.
        /// </summary>
        public enum Columns
        {
            ID,
            InetKunde,
            KundenKategorie,
            KundenNr,
            Firma,
            Anrede,
            Titel,
            Vorname,
            Name,
            Strasse,
            PLZ,
            Ort,
            Land,
            Tel,
            Fax,
            EMail,
            Anmerkung,
            Erstellt,
            Aktiv,
            Mobil,
            Haendler,
            Rabatt,
            USTID,
            Newsletter,
            Zusatz,
            ZHaenden,
            EbayName,
            Buyer,
            AdressZusatz,
            Geburtstag,
            WWW,
            Sperre,
            PostID,
            KundenGruppe,
            Drittland,
            Zahlungsziel,
            Sprache,
            ISO,
            Bundesland,
            Herkunft,
            KassenKunde,
            Status,
            HRNr,
            Zahlungsart,
            Debitorennr,
            SteuerNr,
            Kreditlimit,
            /// <summary>
            /// KKunde has the same value as ID, so any call given Columns.KKunde addresses index 0,
            /// which is bound to kKunde.
            /// </summary>
            KKunde = ID
        }
    }
}
