using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Maps to the table type TYPE_spadresseInsert in schema Daten; kInternalId matches each
    /// input row to its result row.
    /// </summary>
    [SqlType("TYPE_spadresseInsert", "Daten")]
    public class JtlDbType_spAdresseInsert_Input
    {
        public JtlDbType_spAdresseInsert_Input(int internalId, TAdresse tAdresse)
        {
            kInternalId = internalId;
            kKunde = tAdresse.Kunde;
            cFirma = tAdresse.Firma;
            cAnrede = tAdresse.Anrede;
            cTitel = tAdresse.Titel;
            cVorname = tAdresse.Vorname;
            cName = tAdresse.Name;
            cStrasse = tAdresse.Strasse;
            cPLZ = tAdresse.PLZ;
            cOrt = tAdresse.Ort;
            cLand = tAdresse.Land;
            cTel = tAdresse.Tel;
            cZusatz = tAdresse.Zusatz;
            cAdressZusatz = tAdresse.AdressZusatz;
            cPostID = tAdresse.PostID;
            cMobil = tAdresse.Mobil;
            cMail = tAdresse.Mail;
            cFax = tAdresse.Fax;
            cBundesland = tAdresse.Bundesland;
            cISO = tAdresse.ISO;
            nStandard = tAdresse.Standard;
            nTyp = tAdresse.Typ;
        }

        public int kInternalId { get; set; }
        public int kKunde { get; set; }
        public string cFirma { get; set; }
        public string cAnrede { get; set; }
        public string cTitel { get; set; }
        public string cVorname { get; set; }
        public string cName { get; set; }
        public string cStrasse { get; set; }
        public string cPLZ { get; set; }
        public string cOrt { get; set; }
        public string cLand { get; set; }
        public string cTel { get; set; }
        public string cZusatz { get; set; }
        public string cAdressZusatz { get; set; }
        public string cPostID { get; set; }
        public string cMobil { get; set; }
        public string cMail { get; set; }
        public string cFax { get; set; }
        public string cBundesland { get; set; }
        public string cISO { get; set; }
        public byte nStandard { get; set; }
        public byte nTyp { get; set; }
    }
}
