/*
 * Builds one row for the customer update call, keyed by kKunde taken from the TKunde's Id. Each
 * value property is paired with a byte xFlag_ property declared right after it. The constructor
 * copies 28 values from the TKunde and sets their 28 flags to 1, then sets the five remaining
 * flags to 0. Address, name and contact fields such as cFirma, cName, cStrasse, cEMail or cISO
 * have no property here, so this type cannot carry changes to them.
 */
using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{    
    [SqlType("TYPE_spkundeUpdate", "Daten")]
    public class JtlDbType_spKundeUpdate_Input
    {                                         
        #region Konstruktoren
        /// <summary>
        /// Values and flags are set in two separate blocks, so a newly added column needs a line in
        /// both. A value copied without its flag line would sit beside a flag that is still 0, the
        /// byte default.
        /// </summary>
        public JtlDbType_spKundeUpdate_Input(TKunde tKunde)
        {        
            // The explicit cast narrows Id to int; under C#'s default unchecked context a value
            // outside the int range would wrap rather than throw.
            kKunde = (int)tKunde.Id;
            kInetKunde = tKunde.InetKunde;
            kKundenKategorie = tKunde.KundenKategorie;
            cKundenNr = tKunde.KundenNr;
            cAnmerkung = tKunde.Anmerkung;
            // dErstellt is flagged 1 whether or not the TKunde holds null, so a null date is
            // marked the same as a real one.
            dErstellt = tKunde.Erstellt;
            cAktiv = tKunde.Aktiv;
            fRabatt = tKunde.Rabatt;
            cNewsletter = tKunde.Newsletter;
            cEbayName = tKunde.EbayName;
            kBuyer = tKunde.Buyer;
            cGeburtstag = tKunde.Geburtstag;
            cWWW = tKunde.WWW;
            cSperre = tKunde.Sperre;
            kKundenGruppe = tKunde.KundenGruppe;
            nDrittland = tKunde.Drittland;
            nZahlungsziel = tKunde.Zahlungsziel;
            kSprache = tKunde.Sprache;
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
        
            //xFlags
            xFlag_kInetKunde=1;
            // Each flag set to 1 marks its column of the type for writing.
            xFlag_kKundenKategorie=1;
            // The flag lines follow the same order as the value copies above, so a missing pair
            // shows up when the two blocks are compared side by side.
            xFlag_cKundenNr=1;
            xFlag_cAnmerkung=1;
            xFlag_dErstellt=1;
            xFlag_cAktiv=1;
            xFlag_fRabatt=1;
            xFlag_cNewsletter=1;
            xFlag_cEbayName=1;
            xFlag_kBuyer=1;
            xFlag_cGeburtstag=1;
            xFlag_cWWW=1;
            xFlag_cSperre=1;
            xFlag_kKundenGruppe=1;
            xFlag_nDrittland=1;
            xFlag_nZahlungsziel=1;
            xFlag_kSprache=1;
            xFlag_cHerkunft=1;
            xFlag_cKassenKunde=1;
            xFlag_cStatus=1;
            xFlag_cHRNr=1;
            xFlag_kZahlungsart=1;
            xFlag_nDebitorennr=1;
            xFlag_cSteuerNr=1;
            xFlag_nKreditlimit=1;       
            xFlag_kKundenDrucktext=1;
            xFlag_nMahnstopp=1;
            xFlag_nMahnrhythmus=1;       
            // These five columns are not assigned by the constructor, so they are left unflagged
            // and their stored values are kept.
            xFlag_kFirma=0;
            xFlag_fProvision=0;
            xFlag_nVertreter=0;
            xFlag_fSkonto=0;
            xFlag_nSkontoInTagen=0;       		             
        }
        #endregion
       
        #region Getter/Setter für Eigenschaften
        /// <summary>
        /// kKunde is the only value without an xFlag_ partner.
        /// </summary>
        public int kKunde { get; set; }
        public int kInetKunde { get; set; }
        /// <summary>
        /// Flags are bytes; the constructor writes only 0 and 1, and a caller can overwrite any
        /// flag after construction.
        /// </summary>
        public byte xFlag_kInetKunde { get; set; }
        public int kKundenKategorie { get; set; }
        public byte xFlag_kKundenKategorie { get; set; }
        public string cKundenNr { get; set; }
        public byte xFlag_cKundenNr { get; set; }
        public string cAnmerkung { get; set; }
        public byte xFlag_cAnmerkung { get; set; }
        /// <summary>
        /// dErstellt is the only non-string value here that can be null.
        /// </summary>
        public System.Nullable<System.DateTime> dErstellt { get; set; }
        public byte xFlag_dErstellt { get; set; }
        public string cAktiv { get; set; }
        public byte xFlag_cAktiv { get; set; }
        public decimal fRabatt { get; set; }
        public byte xFlag_fRabatt { get; set; }
        public string cNewsletter { get; set; }
        public byte xFlag_cNewsletter { get; set; }
        public string cEbayName { get; set; }
        public byte xFlag_cEbayName { get; set; }
        public int kBuyer { get; set; }
        public byte xFlag_kBuyer { get; set; }
        public string cGeburtstag { get; set; }
        public byte xFlag_cGeburtstag { get; set; }
        public string cWWW { get; set; }
        public byte xFlag_cWWW { get; set; }
        public string cSperre { get; set; }
        public byte xFlag_cSperre { get; set; }
        public int kKundenGruppe { get; set; }
        public byte xFlag_kKundenGruppe { get; set; }
        public int nDrittland { get; set; }
        public byte xFlag_nDrittland { get; set; }
        public int nZahlungsziel { get; set; }
        public byte xFlag_nZahlungsziel { get; set; }
        public int kSprache { get; set; }
        public byte xFlag_kSprache { get; set; }
        public string cHerkunft { get; set; }
        public byte xFlag_cHerkunft { get; set; }
        public string cKassenKunde { get; set; }
        public byte xFlag_cKassenKunde { get; set; }
        public string cStatus { get; set; }
        public byte xFlag_cStatus { get; set; }
        public string cHRNr { get; set; }
        public byte xFlag_cHRNr { get; set; }
        public int kZahlungsart { get; set; }
        public byte xFlag_kZahlungsart { get; set; }
        public int nDebitorennr { get; set; }
        public byte xFlag_nDebitorennr { get; set; }
        public string cSteuerNr { get; set; }
        public byte xFlag_cSteuerNr { get; set; }
        public int nKreditlimit { get; set; }
        public byte xFlag_nKreditlimit { get; set; }
        public int kKundenDrucktext { get; set; }
        public byte xFlag_kKundenDrucktext { get; set; }
        public int nMahnstopp { get; set; }
        public byte xFlag_nMahnstopp { get; set; }
        public int nMahnrhythmus { get; set; }
        public byte xFlag_nMahnrhythmus { get; set; }
        /// <summary>
        /// kFirma and the four properties after it hold default zeros, and the constructor sets
        /// their flags to 0. A caller that assigns one of them must also set its xFlag_ to 1 for
        /// the value to be marked.
        /// </summary>
        public int kFirma { get; set; }
        public byte xFlag_kFirma { get; set; }
        public decimal fProvision { get; set; }
        public byte xFlag_fProvision { get; set; }
        public int nVertreter { get; set; }
        public byte xFlag_nVertreter { get; set; }
        public decimal fSkonto { get; set; }
        public byte xFlag_fSkonto { get; set; }
        public int nSkontoInTagen { get; set; }
        public byte xFlag_nSkontoInTagen { get; set; }   
        #endregion
    }
}
