/*
 * Builds one row for the customer insert call from a caller-supplied InternalId plus customer
 * values copied from a TKunde. The class carries the SqlType attribute with the name
 * TYPE_spkundeInsert and "Daten", the same second argument used by the delete, update and
 * insert-output types. Its value properties match JtlDbType_spKundeBase one for one, except that
 * InternalId stands where the base type has kKunde. The insert-output type has a kInternalId
 * property of the same int type.
 */
using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{                                              
    [SqlType("TYPE_spkundeInsert", "Daten")]
    public class JtlDbType_spKundeInsert_Input
    {
        #region Konstruktoren
        /// <summary>
        /// internalId is stored exactly as given, with no range or uniqueness check, and it is the
        /// only value not read from tKunde. No customer key is taken, because this type has no
        /// kKunde property at all.
        /// </summary>
        public JtlDbType_spKundeInsert_Input(int internalId, TKunde tKunde)
        {            
            InternalId = internalId;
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
            // A null creation date on the TKunde stays null here.
            dErstellt = tKunde.Erstellt;
            cAktiv = tKunde.Aktiv;
            cMobil = tKunde.Mobil;
            fRabatt = tKunde.Rabatt;
            cUSTID = tKunde.USTID;
            cNewsletter = tKunde.Newsletter;
            cZusatz = tKunde.Zusatz;
            cEbayName = tKunde.EbayName;
            // kBuyer is copied as a plain int, so a 0 stays 0 and is not turned into null.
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
        #endregion
          
        #region Getter/Setter für Eigenschaften
        /// <summary>
        /// InternalId comes from the constructor argument and not from the TKunde, so two rows
        /// built from the same customer can carry different ids.
        /// </summary>
        public int InternalId { get; set; }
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
        /// <summary>
        /// dErstellt is the only property here, apart from the strings, that can hold null.
        /// </summary>
        public System.Nullable<System.DateTime> dErstellt { get; set; }
        public string cAktiv { get; set; }
        public string cMobil { get; set; }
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
        public int nKreditlimit { get; set; }
        public int kKundenDrucktext { get; set; }
        public int nMahnstopp { get; set; }
        public int nMahnrhythmus { get; set; }
        /// <summary>
        /// kFirma, fProvision, nVertreter, fSkonto and nSkontoInTagen are declared but not filled
        /// by the constructor, so they hold 0 and 0m unless a caller sets them.
        /// </summary>
        public int kFirma { get; set; }
        public decimal fProvision { get; set; }
        public int nVertreter { get; set; }
        public decimal fSkonto { get; set; }
        public int nSkontoInTagen { get; set; }                 
        #endregion
    }
}
