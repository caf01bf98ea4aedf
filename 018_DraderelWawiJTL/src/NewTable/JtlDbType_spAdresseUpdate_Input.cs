using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Maps to the table type TYPE_spadresseUpdate in schema Daten. Each value column has an xFlag
    /// column; all are set, so every column is written.
    /// </summary>
    [SqlType("TYPE_spadresseUpdate", "Daten")]
    public class JtlDbType_spAdresseUpdate_Input
    {
        public JtlDbType_spAdresseUpdate_Input(TAdresse tAdresse)
        {
            kAdresse = (int)tAdresse.Id;
            cFirma = tAdresse.Firma;
            xFlag_cFirma = 1;
            cAnrede = tAdresse.Anrede;
            xFlag_cAnrede = 1;
            cTitel = tAdresse.Titel;
            xFlag_cTitel = 1;
            cVorname = tAdresse.Vorname;
            xFlag_cVorname = 1;
            cName = tAdresse.Name;
            xFlag_cName = 1;
            cStrasse = tAdresse.Strasse;
            xFlag_cStrasse = 1;
            cPLZ = tAdresse.PLZ;
            xFlag_cPLZ = 1;
            cOrt = tAdresse.Ort;
            xFlag_cOrt = 1;
            cLand = tAdresse.Land;
            xFlag_cLand = 1;
            cTel = tAdresse.Tel;
            xFlag_cTel = 1;
            cZusatz = tAdresse.Zusatz;
            xFlag_cZusatz = 1;
            cAdressZusatz = tAdresse.AdressZusatz;
            xFlag_cAdressZusatz = 1;
            cPostID = tAdresse.PostID;
            xFlag_cPostID = 1;
            cMobil = tAdresse.Mobil;
            xFlag_cMobil = 1;
            cMail = tAdresse.Mail;
            xFlag_cMail = 1;
            cFax = tAdresse.Fax;
            xFlag_cFax = 1;
            cBundesland = tAdresse.Bundesland;
            xFlag_cBundesland = 1;
            cISO = tAdresse.ISO;
            xFlag_cISO = 1;
            nStandard = tAdresse.Standard;
            xFlag_nStandard = 1;
            nTyp = tAdresse.Typ;
            xFlag_nTyp = 1;
        }

        public int kAdresse { get; set; }
        public string cFirma { get; set; }
        public byte xFlag_cFirma { get; set; }
        public string cAnrede { get; set; }
        public byte xFlag_cAnrede { get; set; }
        public string cTitel { get; set; }
        public byte xFlag_cTitel { get; set; }
        public string cVorname { get; set; }
        public byte xFlag_cVorname { get; set; }
        public string cName { get; set; }
        public byte xFlag_cName { get; set; }
        public string cStrasse { get; set; }
        public byte xFlag_cStrasse { get; set; }
        public string cPLZ { get; set; }
        public byte xFlag_cPLZ { get; set; }
        public string cOrt { get; set; }
        public byte xFlag_cOrt { get; set; }
        public string cLand { get; set; }
        public byte xFlag_cLand { get; set; }
        public string cTel { get; set; }
        public byte xFlag_cTel { get; set; }
        public string cZusatz { get; set; }
        public byte xFlag_cZusatz { get; set; }
        public string cAdressZusatz { get; set; }
        public byte xFlag_cAdressZusatz { get; set; }
        public string cPostID { get; set; }
        public byte xFlag_cPostID { get; set; }
        public string cMobil { get; set; }
        public byte xFlag_cMobil { get; set; }
        public string cMail { get; set; }
        public byte xFlag_cMail { get; set; }
        public string cFax { get; set; }
        public byte xFlag_cFax { get; set; }
        public string cBundesland { get; set; }
        public byte xFlag_cBundesland { get; set; }
        public string cISO { get; set; }
        public byte xFlag_cISO { get; set; }
        public byte nStandard { get; set; }
        public byte xFlag_nStandard { get; set; }
        public byte nTyp { get; set; }
        public byte xFlag_nTyp { get; set; }
    }
}
