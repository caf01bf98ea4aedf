using System.Collections.Generic;
using System.Linq;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Address of a customer (tAdresse); nStandard marks the customer's standard address. The
    /// Wawi procedures spAdresseInsert/Update/Delete take the rows as JtlDbType_spAdresse* table
    /// types.
    /// </summary>
    public sealed class TAdresse : WawiTable
    {
        public enum Columns
        {
            ID,
            InetAdresse,
            Kunde,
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
            Zusatz,
            AdressZusatz,
            PostID,
            Mobil,
            Mail,
            Fax,
            Bundesland,
            ISO,
            Standard,
            Typ
        }

        public TAdresse() : base(typeof(Columns))
        {
        }

        public override string TableName => "tAdresse";

        public int InetAdresse
        {
            get => GetInt32((int) Columns.InetAdresse);
            set => this[(int) Columns.InetAdresse] = value;
        }

        public int Kunde
        {
            get => GetInt32((int) Columns.Kunde);
            set => this[(int) Columns.Kunde] = value;
        }

        public string Firma
        {
            get => (string) this[(int) Columns.Firma];
            set => this[(int) Columns.Firma] = value;
        }

        public string Anrede
        {
            get => (string) this[(int) Columns.Anrede];
            set => this[(int) Columns.Anrede] = value;
        }

        public string Titel
        {
            get => (string) this[(int) Columns.Titel];
            set => this[(int) Columns.Titel] = value;
        }

        public string Vorname
        {
            get => (string) this[(int) Columns.Vorname];
            set => this[(int) Columns.Vorname] = value;
        }

        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public string Strasse
        {
            get => (string) this[(int) Columns.Strasse];
            set => this[(int) Columns.Strasse] = value;
        }

        public string PLZ
        {
            get => (string) this[(int) Columns.PLZ];
            set => this[(int) Columns.PLZ] = value;
        }

        public string Ort
        {
            get => (string) this[(int) Columns.Ort];
            set => this[(int) Columns.Ort] = value;
        }

        public string Land
        {
            get => (string) this[(int) Columns.Land];
            set => this[(int) Columns.Land] = value;
        }

        public string Tel
        {
            get => (string) this[(int) Columns.Tel];
            set => this[(int) Columns.Tel] = value;
        }

        public string Zusatz
        {
            get => (string) this[(int) Columns.Zusatz];
            set => this[(int) Columns.Zusatz] = value;
        }

        public string AdressZusatz
        {
            get => (string) this[(int) Columns.AdressZusatz];
            set => this[(int) Columns.AdressZusatz] = value;
        }

        public string PostID
        {
            get => (string) this[(int) Columns.PostID];
            set => this[(int) Columns.PostID] = value;
        }

        public string Mobil
        {
            get => (string) this[(int) Columns.Mobil];
            set => this[(int) Columns.Mobil] = value;
        }

        public string Mail
        {
            get => (string) this[(int) Columns.Mail];
            set => this[(int) Columns.Mail] = value;
        }

        public string Fax
        {
            get => (string) this[(int) Columns.Fax];
            set => this[(int) Columns.Fax] = value;
        }

        public string Bundesland
        {
            get => (string) this[(int) Columns.Bundesland];
            set => this[(int) Columns.Bundesland] = value;
        }

        public string ISO
        {
            get => (string) this[(int) Columns.ISO];
            set => this[(int) Columns.ISO] = value;
        }

        public byte Standard
        {
            get => GetByte((int) Columns.Standard);
            set => this[(int) Columns.Standard] = value;
        }

        public byte Typ
        {
            get => GetByte((int) Columns.Typ);
            set => this[(int) Columns.Typ] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kAdresse");
            RegisterColumn((int) Columns.InetAdresse, "kInetAdresse");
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
            RegisterColumn((int) Columns.ISO, "cISO");
            RegisterColumn((int) Columns.Standard, "nStandard");
            RegisterColumn((int) Columns.Typ, "nTyp");
        }

        public static List<JtlDbType_spAdresseDelete_Input> ConvertToSpAdresseDelete_Input(List<TAdresse> tAdresseList)
        {
            return tAdresseList?.Select(tAdresse => new JtlDbType_spAdresseDelete_Input(tAdresse)).ToList();
        }

        public JtlDbType_spAdresseInsert_Input ConvertToSpAdresseInsert_Input(int internalId = 1)
        {
            return new JtlDbType_spAdresseInsert_Input(internalId, this);
        }

        public static List<JtlDbType_spAdresseUpdate_Input> ConvertToSpAdresseUpdate_Input(List<TAdresse> tAdresseList)
        {
            return tAdresseList?.Select(tAdresse => new JtlDbType_spAdresseUpdate_Input(tAdresse)).ToList();
        }
    }
}
