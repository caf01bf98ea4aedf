using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tfirma
    /// </summary>
    public sealed class TFirma :WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TFirma() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tfirma";
        /// <summary>
        /// Gibt den Namens der Firma zurück.
        /// </summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }
        /// <summary>
        /// Gibt den Unternehmer der Firma zurück.
        /// </summary>
        public string Unternehmer
        {
            get => (string)this[(int)Columns.Unternehmer];
            set => this[(int)Columns.Unternehmer] = value;
        }
        /// <summary>
        /// Gibt die Firmenstraße zurück.
        /// </summary>
        public string Strasse
        {
            get => (string)this[(int)Columns.Strasse];
            set => this[(int)Columns.Strasse] = value;
        }
        /// <summary>
        /// Gibt die PLZ der Firma zurück.
        /// </summary>
        public string PLZ
        {
            get => (string)this[(int)Columns.PLZ];
            set => this[(int)Columns.PLZ] = value;
        }
        /// <summary>
        /// Gibt den Ort der Firma zurück.
        /// </summary>
        public string Ort
        {
            get => (string)this[(int)Columns.Ort];
            set => this[(int)Columns.Ort] = value;
        }
        /// <summary>
        /// Gibt das Land der Firma zurück.
        /// </summary>
        public string Land
        {
            get => (string)this[(int)Columns.Land];
            set => this[(int)Columns.Land] = value;
        }
        /// <summary>
        /// Gibt die Telefonnummer der Firma zurück.
        /// </summary>
        public string Tel
        {
            get => (string)this[(int)Columns.Tel];
            set => this[(int)Columns.Tel] = value;
        }
        /// <summary>
        /// Gibt die Fax-Nummer der Firma zurück.
        /// </summary>
        public string Fax
        {
            get => (string)this[(int)Columns.Fax];
            set => this[(int)Columns.Fax] = value;
        }
        /// <summary>
        /// Gibt die E-Mail-Adresse der Firma zurück.
        /// </summary>
        public string EMail
        {
            get => (string)this[(int)Columns.EMail];
            set => this[(int)Columns.EMail] = value;
        }
        /// <summary>
        /// Gibt die Webseite der Firma zurück.
        /// </summary>
        public string WWW
        {
            get => (string)this[(int)Columns.WWW];
            set => this[(int)Columns.WWW] = value;
        }
        /// <summary>
        /// Gibt die Bankleitzahl der Firma zurück.
        /// </summary>
        public string BLZ
        {
            get => (string)this[(int)Columns.BLZ];
            set => this[(int)Columns.BLZ] = value;
        }
        /// <summary>
        /// Gibt die Kontonummer der Firma zurück.
        /// </summary>
        public string KontoNr
        {
            get => (string)this[(int)Columns.KontoNr];
            set => this[(int)Columns.KontoNr] = value;
        }
        /// <summary>
        /// Gibt den Bank der Firma zurück.
        /// </summary>
        public string Bank
        {
            get => (string)this[(int)Columns.Bank];
            set => this[(int)Columns.Bank] = value;
        }
        /// <summary>
        /// Gibt die UStID der Firma zurück.
        /// </summary>
        public string USTID
        {
            get => (string)this[(int)Columns.USTID];
            set => this[(int)Columns.USTID] = value;
        }
        /// <summary>
        /// Gibt die Steuernummer der Firma zurück.
        /// </summary>
        public string SteuerNr
        {
            get => (string)this[(int)Columns.SteuerNr];
            set => this[(int)Columns.SteuerNr] = value;
        }
        /// <summary>
        /// Gibt den Internetname des Shoppsystems der Firma zurück.
        /// </summary>
        public string Inet
        {
            get => (string)this[(int)Columns.Inet];
            set => this[(int)Columns.Inet] = value;
        }
        /// <summary>
        /// Gibt den Intrahship Kundennunder der Firma zurück.
        /// </summary>
        public string IntrashipKdNr
        {
            get => (string)this[(int)Columns.IntrashipKdNr];
            set => this[(int)Columns.IntrashipKdNr] = value;
        }
        /// <summary>
        /// Gibt den UPS Kundennummer der Firma zurück.
        /// </summary>
        public string UPSKdNr
        {
            get => (string)this[(int)Columns.UPSKdNr];
            set => this[(int)Columns.UPSKdNr] = value;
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
        /// Gibt die Kopfgrafik zurück.
        /// </summary>
        public string KopfGrafik
        {
            get => (string)this[(int)Columns.KopfGrafik];
            set => this[(int)Columns.KopfGrafik] = value;
        }
        /// <summary>
        /// Gibt die Fusszeile zurück.
        /// </summary>
        public string Fusszeile
        {
            get => (string)this[(int)Columns.Fusszeile];
            set => this[(int)Columns.Fusszeile] = value;
        }
        /// <summary>
        /// Gibt den Namen des Kontoinhaber zurück.
        /// </summary>
        public string KontoInhaber
        {
            get => (string)this[(int)Columns.KontoInhaber];
            set => this[(int)Columns.KontoInhaber] = value;
        }
        /// <summary>
        /// Gibt ob der Eintrag aktiv ist zurück.
        /// </summary>
        public string Aktiv
        {
            // The active flag is kept as a string, not a number or bool, so callers must compare
            // the text value.
            get => (string)this[(int)Columns.Aktiv];
            set => this[(int)Columns.Aktiv] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // The primary key is kFirma. The same value is referenced as Firma by users and
            // running numbers.
            RegisterColumn((int)Columns.ID, "kFirma");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Unternehmer, "cUnternehmer");
            RegisterColumn((int)Columns.Strasse, "cStrasse");
            RegisterColumn((int)Columns.PLZ, "cPLZ");
            RegisterColumn((int)Columns.Ort, "cOrt");
            RegisterColumn((int)Columns.Land, "cLand");
            RegisterColumn((int)Columns.Tel, "cTel");
            RegisterColumn((int)Columns.Fax, "cFax");
            RegisterColumn((int)Columns.EMail, "cEMail");
            RegisterColumn((int)Columns.WWW, "cWWW");
            RegisterColumn((int)Columns.BLZ, "cBLZ");
            RegisterColumn((int)Columns.KontoNr, "cKontoNr");
            RegisterColumn((int)Columns.Bank, "cBank");
            RegisterColumn((int)Columns.USTID, "cUSTID");
            RegisterColumn((int)Columns.SteuerNr, "cSteuerNr");
            RegisterColumn((int)Columns.Inet, "cInet");
            RegisterColumn((int)Columns.IntrashipKdNr, "cIntrashipKdNr");
            RegisterColumn((int)Columns.UPSKdNr, "cUPSKdNr");
            RegisterColumn((int)Columns.IBAN, "cIBAN");
            RegisterColumn((int)Columns.BIC, "cBIC");
            RegisterColumn((int)Columns.KopfGrafik, "cKopfGrafik");
            RegisterColumn((int)Columns.Fusszeile, "cFusszeile");
            RegisterColumn((int)Columns.KontoInhaber, "cKontoInhaber");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
        }

        /// <summary>
        /// Columns from TFirma
        /// </summary>
        public enum Columns : int
        {
            ID,
            Name,
            Unternehmer,
            Strasse,
            PLZ,
            Ort,
            Land,
            Tel,
            Fax,
            EMail,
            WWW,
            BLZ,
            KontoNr,
            Bank,
            USTID,
            SteuerNr,
            Inet,
            IntrashipKdNr,
            UPSKdNr,
            IBAN,
            BIC,
            KopfGrafik,
            Fusszeile,
            KontoInhaber,
            Aktiv,
            kFirma = ID
        }
    }
}
