/*
 * Copies a TKunde customer record into a flat set of public properties named after customer table
 * columns, one plain value per column. The constructor reads each value once from the TKunde and
 * keeps no reference to it, so later changes to that TKunde are not seen here. A few properties
 * are never set by the constructor and keep their C# defaults until a caller assigns them. Unlike
 * the insert, update and delete types beside it, this class carries no SqlType attribute.
 */
namespace Draderel.Wawi.JTL.NewTable
{
    public class JtlDbType_spKundeBase
    {
        /// <summary>
        /// Every assignment is a straight copy with no conversion or check, so a null string or a
        /// null dErstellt from the TKunde passes through unchanged.
        /// </summary>
        public JtlDbType_spKundeBase(TKunde tKunde)
        {                                                              
            kInetKunde = tKunde.InetKunde;
            kKundenKategorie = tKunde.KundenKategorie;
            cKundenNr = tKunde.KundenNr;
            cFirma = tKunde.Firma;
            cAnrede = tKunde.Anrede;
            cTitel = tKunde.Titel;
            cVorname = tKunde.Vorname;
            cName = tKunde.Name;
            cStrasse = tKunde.Strasse;
            cPLZ = tKunde.PLZ;
            cOrt = tKunde.Ort;
            cLand = tKunde.Land;
            cTel = tKunde.Tel;
            cFax = tKunde.Fax;
            cEMail = tKunde.EMail;
            cAnmerkung = tKunde.Anmerkung;
            // dErstellt is a nullable DateTime, so a missing creation date stays null rather than
            // turning into a default date.
            dErstellt = tKunde.Erstellt;
            cAktiv = tKunde.Aktiv;
            cMobil = tKunde.Mobil;
            fRabatt = tKunde.Rabatt;
            cUSTID = tKunde.USTID;
            cNewsletter = tKunde.Newsletter;
            cZusatz = tKunde.Zusatz;
            cEbayName = tKunde.EbayName;
            kBuyer = tKunde.Buyer;
            cAdressZusatz = tKunde.AdressZusatz;
            cGeburtstag = tKunde.Geburtstag;
            cWWW = tKunde.WWW;
            cSperre = tKunde.Sperre;
            cPostID = tKunde.PostID;
            kKundenGruppe = tKunde.KundenGruppe;
            nDrittland = tKunde.Drittland;
            nZahlungsziel = tKunde.Zahlungsziel;
            kSprache = tKunde.Sprache;
            cISO = tKunde.ISO;    
            cBundesland = tKunde.Bundesland;
            cHerkunft = tKunde.Herkunft;
            cKassenKunde = tKunde.KassenKunde;
            cStatus = tKunde.Status;
            cHRNr = tKunde.HRNr;
            kZahlungsart = tKunde.Zahlungsart;
            nDebitorennr = tKunde.Debitorennr;
            cSteuerNr = tKunde.SteuerNr;                                                        
            nKreditlimit = tKunde.Kreditlimit;
            kKundenDrucktext = tKunde.KundenDrucktext;
            nMahnstopp = tKunde.Mahnstopp;
            nMahnrhythmus = tKunde.Mahnrhytmus;            	
        } 
        
        #region Getter/Setter für Eigenschaften
        /// <summary>
        /// The constructor has no source for kKunde, so on a freshly built object it reads 0 until
        /// a caller sets it.
        /// </summary>
        public int kKunde { get; set; }
        public int kInetKunde { get; set; }
        public int kKundenKategorie { get; set; }
        public string cKundenNr { get; set; }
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
        public string cFax { get; set; }
        public string cEMail { get; set; }
        public string cAnmerkung { get; set; }
        public System.Nullable<System.DateTime> dErstellt { get; set; }
        public string cAktiv { get; set; }
        public string cMobil { get; set; }
        /// <summary>
        /// fRabatt is a decimal, so the discount is carried without binary floating-point rounding.
        /// </summary>
        public decimal fRabatt { get; set; }
        public string cUSTID { get; set; }
        public string cNewsletter { get; set; }
        public string cZusatz { get; set; }
        public string cEbayName { get; set; }
        public int kBuyer { get; set; }
        public string cAdressZusatz { get; set; }
        public string cGeburtstag { get; set; }
        public string cWWW { get; set; }
        public string cSperre { get; set; }
        public string cPostID { get; set; }
        public int kKundenGruppe { get; set; }
        public int nDrittland { get; set; }
        public int nZahlungsziel { get; set; }
        public int kSprache { get; set; }
        public string cISO { get; set; }
        public string cBundesland { get; set; }
        public string cHerkunft { get; set; }
        public string cKassenKunde { get; set; }
        public string cStatus { get; set; }
        public string cHRNr { get; set; }
        public int kZahlungsart { get; set; }
        public int nDebitorennr { get; set; }
        public string cSteuerNr { get; set; }
        /// <summary>
        /// nKreditlimit is an int here, so only whole-number limits fit in this property.
        /// </summary>
        public int nKreditlimit { get; set; }
        public int kKundenDrucktext { get; set; }
        public int nMahnstopp { get; set; }
        public int nMahnrhythmus { get; set; }
        /// <summary>
        /// kFirma through nSkontoInTagen are the five properties the constructor leaves unset: the
        /// ints read 0 and the decimals fProvision and fSkonto read 0m until a caller assigns them.
        /// </summary>
        public int kFirma { get; set; }
        public decimal fProvision { get; set; }
        public int nVertreter { get; set; }
        public decimal fSkonto { get; set; }
        public int nSkontoInTagen { get; set; }              
        #endregion
    }
}
