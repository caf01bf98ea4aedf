/*
 * Maps rows of the tArtikel table to typed properties and works out the tax rate for one article.
 * Each column is named by a member of the Columns enum. RegisterColumns binds that member's
 * numeric value to a SQL column name, and every property reads or writes the base indexer at the
 * same value, converting through the WawiTable helpers for decimals, integers, bytes and flags.
 * GetSteuer first checks the database version and sends older databases to the TArtikel2 lookup.
 * Otherwise it resolves a tax zone, reads the article's stored row for its tax class and looks up
 * the rate for that zone and class, falling back to GetDefaultSteuer. Barcode and UPC pass their
 * values through CheckEan, and UPC falls back to Barcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Settings;

namespace Draderel.Wawi.JTL.NewTable
{
  public partial class TArtikel : WawiTable
  {
    /// <summary>
    /// Produces the Steuer in two steps. The firma and the shipping country give candidate zones,
    /// which TSteuerzoneLand.GetSteuerzone reduces to one zone id for the delivery country. A tax
    /// class then picks the rate row inside that zone. Steuer.GetSteuer builds the result from the
    /// rate found. GetDefaultSteuer supplies the result when the zone is 0 or less, or when no
    /// matching rate row exists. Every step queries the wawi connection again, and this method
    /// caches nothing.
    /// </summary>
    public static Steuer GetSteuer(DatabaseConnector wawi, UShop shop, Land lieferland, Land versandland, Artikel artikel, int firma)
    {
            // Databases older than JtlConnector.MinVersion use the TArtikel2 lookup. That call
            // takes neither versandland nor firma, so both arguments have no effect on this path.
            if (Table.TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
                return Draderel.Wawi.JTL.Table.TArtikel2.GetSteuer(wawi, shop, lieferland, artikel);
            }

            // A null versandland falls back to the code "DE", so a call without a shipping country
            // and with firma 1 queries the zones for (1, "DE"). A non-null versandland supplies
            // its Iso2 as it stands.
            List<Int64> zones = TSteuerzone.GetSteuerzonen(wawi, firma, versandland?.Iso2 ?? "DE");
            // Reduces the candidate list to one zone id for the delivery country. Any result of 0
            // or below skips every rate lookup and goes straight to GetDefaultSteuer.
            Int64 zone = TSteuerzoneLand.GetSteuerzone(wawi, shop, lieferland, zones);
            if (zone > 0)
            {
                // Loads the stored article row matching artikel.WawiId to read its tax class. The
                // null check below decides which branch supplies the class: this row's
                // Steuerklasse or the standard class.
                TArtikel artikelWawi = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst();
                if (artikelWawi != null)
                {
                    // Selects the rate for the pair (zone, article tax class); zone 3 with
                    // Steuerklasse 2 matches only a row holding both values. If no such row
                    // exists, the code does not retry with the standard class. Control falls
                    // through to GetDefaultSteuer.
                    TSteuersatz steuersatz = wawi.Select<TSteuersatz>()
                                                 .Where(TSteuersatz.Columns.Steuerzone, zone)
                                                 .Where(TSteuersatz.Columns.Steuerklasse, artikelWawi.Steuerklasse)
                                                 .ExecuteFirst();
                    if (steuersatz != null)
                    {
                        // Steuer.GetSteuer turns the stored rate value into the returned Steuer.
                        // The standard-class branch below does the same conversion.
                        return Steuer.GetSteuer(steuersatz.Steuersatz);
                    }
                }
                else
                {
                    // With no stored article row, the tax class comes from the first class flagged
                    // Standard. The rate is then looked up in the same zone as on the branch
                    // above.
                    TSteuerklasse steuerklasse = wawi.Select<TSteuerklasse>()
                                                     .Where(TSteuerklasse.Columns.Standard, true)
                                                     .ExecuteFirst();
                    TSteuersatz steuersatz = null;
                    if (steuerklasse != null)
                    {
                        steuersatz = wawi.Select<TSteuersatz>()
                                         .Where(TSteuersatz.Columns.Steuerzone, zone)
                                         .Where(TSteuersatz.Columns.Steuerklasse, steuerklasse.Id)
                                         .ExecuteFirst();
                    }
                    else
                    {
                        // If no class is flagged Standard, class id 1 is used as a fixed value.
                        // The zone filter still applies, so zone 3 queries the pair (3, 1).
                        steuersatz = wawi.Select<TSteuersatz>()
                                         .Where(TSteuersatz.Columns.Steuerzone, zone)
                                         .Where(TSteuersatz.Columns.Steuerklasse, 1)
                                         .ExecuteFirst();
                    }

                    // Both class choices end here. A missing rate row leads to GetDefaultSteuer,
                    // the same as the other unmatched cases.
                    if (steuersatz != null)
                    {
                        return Steuer.GetSteuer(steuersatz.Steuersatz);
                    }
                }
            }

            // Shared fallback for a zone of 0 or below and for any unmatched rate row. It receives
            // the shop and the article, but not the countries or firma.
            return GetDefaultSteuer(wawi, shop, artikel);
        }
        

        /// <summary>
        /// Puts string.Empty in the first slot, so Id 42 with ArtNr "A-100" formats as " (ID:42,
        /// ArtNr:A-100)", with a leading space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (ID:{1}, ArtNr:{2})", string.Empty, Id, ArtNr);
        }

        #region JTL NewTable

        /// <summary>
        /// Each member's numeric value is the slot index that the properties pass to the base
        /// indexer and helpers. RegisterColumns binds that same value to a SQL column name. Values
        /// are implicit and sequential from ID = 0, so inserting or reordering a member shifts
        /// every later index. Properties and registrations stay aligned because both refer to
        /// members by name rather than by number.
        /// </summary>
        public enum Columns
        {
            /// <summary>
            /// ID is bound to kArtikel, and GetSteuer matches this column against artikel.WawiId.
            /// </summary>
            ID,
            ArtNr,
            VKNetto,
            UVP,
            Anmerkung,
            Preisliste,
            Aktiv,
            Lagerbestand,
            Mindestbestellmaenge,
            Barcode,
            Erloeskonto,
            TopArtikel,
            Inet,
            DelInet,
            Gewicht,
            Neu,
            LagerArtikel,
            Teilbar,
            LagerAktiv,
            LagerKleinerNull,
            Midestbestand,
            EKNetto,
            EbayPreis,
            LagerVariation,
            Delete,
            Mod,
            Packeinheit,
            VPE,
            VPEWert,
            Suchbegriffe,
            Taric,
            Herkunftsland,
            /// <summary>
            /// Bound to kSteuerklasse. GetSteuer reads it through the Steuerklasse property to
            /// choose the rate row within a zone.
            /// </summary>
            Steuerklasse,
            Erstelldatum,
            Erscheinungsdatum,
            Sort,
            Versandklasse,
            ArtGewicht,
            HAN,
            /// <summary>
            /// Name is registered under the column cSerie and is read and written by the Serie
            /// property; no property in this class is called Name.
            /// </summary>
            Name,
            ISBN,
            UNNummer,
            Gefahrnr,
            ASIN,
            EigenschaftKombi,
            VaterArtikel,
            IstVater,
            IstMindestbestand,
            Abnahmeintervall,
            Stueckliste,
            UPC,
            Warengruppe,
            EPID,
            MHD,
            Charge,
            NichtBestellbar,
            AmazonVK,
            PufferTyp,
            Puffer,
            ProzentualePreisStaffelAktiv,
            SeriennummernVerfolgung,
            Hersteller,
            LieferStatus,
            MassEinheit,
            MassMenge,
            GrundPreisEinheit,
            GrundpreisMenge,
            Breite,
            Hoehe,
            Laenge,
            VPEEinheit,
            LiefertageWennAusverkauft,
            VerkaufsEinheit,
            Bearbeitungszeit,
            ZulaufVerfuegbarAm,
            AutomatischeLiefertageberechnung,
            LetzterEK,
            DLetzterEK,
            BenutzerLetzteAenderung,
            ZulaufVerfuegbarMenge,
            NeuImSortiment,
            EbayAbgleich,
            AmazonFNSKU,
            Zustand,
            Jfpid,
            PaketlaufzeitMin,
            PaketlaufzeitMax,
            /// <summary>
            /// The aliases reuse existing values: Id and kArtikel equal ID, cArtNr equals ArtNr,
            /// kVaterArtikel equals VaterArtikel, and nIstVater equals IstVater. Casting either
            /// name to int gives the same slot and column. The aliases are explicit assignments, so
            /// they take no new index and do not shift the members above. In .NET, ToString on such
            /// a shared value returns one of its names with no defined choice.
            /// </summary>
            Id = ID, cArtNr = ArtNr, kArtikel = ID, kVaterArtikel = VaterArtikel, nIstVater = IstVater
        }

        /// <summary>
        /// The database table this row type is bound to. Every column name registered in
        /// RegisterColumns belongs to this table.
        /// </summary>
        public override string TableName
        {
            get
            {
                return "tArtikel";
            }
        }

        /// <summary>
        /// Bound to cArtNr. The cast returns the stored string as it is, null included. A boxed
        /// object of any other type in the slot would throw InvalidCastException.
        /// </summary>
        public string ArtNr
        {
            get
            {
                return (string) base[(int)Columns.ArtNr];
            }
            set
            {
                base[(int)Columns.ArtNr] = value;
            }
        }

        /// <summary>
        /// Bound to fVKNetto. Reads convert through GetDecimal, while writes box the decimal
        /// straight into the slot with no conversion.
        /// </summary>
        public decimal VKNetto
        {
            get
            {
                return base.GetDecimal((int)Columns.VKNetto);
            }
            set
            {
                base[(int)Columns.VKNetto] = value;
            }
        }

        /// <summary>
        /// Bound to fUVP and handled in the same decimal way as VKNetto.
        /// </summary>
        public decimal UVP
        {
            get
            {
                return base.GetDecimal((int)Columns.UVP);
            }
            set
            {
                base[(int)Columns.UVP] = value;
            }
        }

        /// <summary>
        /// Raw text from cAnmerkung. Null stays null in both directions.
        /// </summary>
        public string Anmerkung
        {
            get
            {
                return (string) base[(int)Columns.Anmerkung];
            }
            set
            {
                base[(int)Columns.Anmerkung] = value;
            }
        }

        /// <summary>
        /// Raw text from cPreisliste, kept as a string and not decoded into a flag.
        /// </summary>
        public string Preisliste
        {
            get
            {
                return (string) base[(int)Columns.Preisliste];
            }
            set
            {
                base[(int)Columns.Preisliste] = value;
            }
        }

        /// <summary>
        /// The flag lives in the string column cAktiv. DecodeStringBool and EncodeStringBool
        /// convert between that stored form and bool, so callers never handle the raw text.
        /// TopArtikel, LagerAktiv, LagerKleinerNull and LagerVariation use the same pair of
        /// helpers.
        /// </summary>
        public bool Aktiv
        {
            get
            {
                return base.DecodeStringBool((int)Columns.Aktiv);
            }
            set
            {
                base.EncodeStringBool((int)Columns.Aktiv, value);
            }
        }

        /// <summary>
        /// Bound to nLagerbestand and read as decimal through GetDecimal, so the value is not
        /// narrowed to an integer here.
        /// </summary>
        public decimal Lagerbestand
        {
            get
            {
                return base.GetDecimal((int)Columns.Lagerbestand);
            }
            set
            {
                base[(int)Columns.Lagerbestand] = value;
            }
        }

        /// <summary>
        /// Bound to nMindestbestellmaenge, with decimal reads through GetDecimal like Lagerbestand.
        /// </summary>
        public decimal Mindestbestellmaenge
        {
            get
            {
                return base.GetDecimal((int)Columns.Mindestbestellmaenge);
            }
            set
            {
                base[(int)Columns.Mindestbestellmaenge] = value;
            }
        }

        /// <summary>
        /// Both directions go through CheckEan. A stored value that fails the check reads back as
        /// null. A failing value passed to the setter is stored as null, so it clears the column
        /// instead of keeping the previous barcode.
        /// </summary>
        public string Barcode
        {
            get
            {
                string value = (string)base[(int)Columns.Barcode];
                return CheckEan(value) ? value : null;
            }
            set
            {
                base[(int)Columns.Barcode] = CheckEan(value) ? value : null;
            }
        }

        /// <summary>
        /// Raw text from cErloeskonto, passed through unchanged.
        /// </summary>
        public string Erloeskonto
        {
            get
            {
                return (string) base[(int)Columns.Erloeskonto];
            }
            set
            {
                base[(int)Columns.Erloeskonto] = value;
            }
        }

        /// <summary>
        /// A string-encoded flag in cTopArtikel, converted through the same string-bool helpers as
        /// Aktiv.
        /// </summary>
        public bool TopArtikel
        {
            get
            {
                return base.DecodeStringBool((int)Columns.TopArtikel);
            }
            set
            {
                base.EncodeStringBool((int)Columns.TopArtikel, value);
            }
        }

        /// <summary>
        /// Stays a raw string from cInet and is not decoded with DecodeStringBool like the flag
        /// properties.
        /// </summary>
        public string Inet
        {
            get
            {
                return (string) base[(int)Columns.Inet];
            }
            set
            {
                base[(int)Columns.Inet] = value;
            }
        }

        /// <summary>
        /// Raw string from cDelInet, with the same untouched handling as Inet.
        /// </summary>
        public string DelInet
        {
            get
            {
                return (string) base[(int)Columns.DelInet];
            }
            set
            {
                base[(int)Columns.DelInet] = value;
            }
        }

        /// <summary>
        /// Bound to fGewicht. It is separate from ArtGewicht, which has its own column fArtGewicht.
        /// </summary>
        public decimal Gewicht
        {
            get
            {
                return base.GetDecimal((int)Columns.Gewicht);
            }
            set
            {
                base[(int)Columns.Gewicht] = value;
            }
        }

        /// <summary>
        /// Raw string from cNeu. Callers receive the stored text, not a bool.
        /// </summary>
        public string Neu
        {
            get
            {
                return (string) base[(int)Columns.Neu];
            }
            set
            {
                base[(int)Columns.Neu] = value;
            }
        }

        /// <summary>
        /// Raw string from cLagerArtikel. This is unlike LagerAktiv, which is decoded into a bool.
        /// </summary>
        public string LagerArtikel
        {
            get
            {
                return (string) base[(int)Columns.LagerArtikel];
            }
            set
            {
                base[(int)Columns.LagerArtikel] = value;
            }
        }

        /// <summary>
        /// Raw string from cTeilbar, returned without conversion.
        /// </summary>
        public string Teilbar
        {
            get
            {
                return (string) base[(int)Columns.Teilbar];
            }
            set
            {
                base[(int)Columns.Teilbar] = value;
            }
        }

        /// <summary>
        /// String-encoded flag in cLagerAktiv, read and written through the string-bool helpers.
        /// </summary>
        public bool LagerAktiv
        {
            get
            {
                return base.DecodeStringBool((int)Columns.LagerAktiv);
            }
            set
            {
                base.EncodeStringBool((int)Columns.LagerAktiv, value);
            }
        }

        /// <summary>
        /// String-encoded flag in cLagerKleinerNull, handled like LagerAktiv.
        /// </summary>
        public bool LagerKleinerNull
        {
            get
            {
                return base.DecodeStringBool((int)Columns.LagerKleinerNull);
            }
            set
            {
                base.EncodeStringBool((int)Columns.LagerKleinerNull, value);
            }
        }

        /// <summary>
        /// Bound to nMidestbestand and read as decimal through GetDecimal.
        /// </summary>
        public decimal Midestbestand
        {
            get
            {
                return base.GetDecimal((int)Columns.Midestbestand);
            }
            set
            {
                base[(int)Columns.Midestbestand] = value;
            }
        }

        /// <summary>
        /// Bound to fEKNetto; reads go through GetDecimal.
        /// </summary>
        public decimal EKNetto
        {
            get
            {
                return base.GetDecimal((int)Columns.EKNetto);
            }
            set
            {
                base[(int)Columns.EKNetto] = value;
            }
        }

        /// <summary>
        /// Bound to fEbayPreis; reads go through GetDecimal.
        /// </summary>
        public decimal EbayPreis
        {
            get
            {
                return base.GetDecimal((int)Columns.EbayPreis);
            }
            set
            {
                base[(int)Columns.EbayPreis] = value;
            }
        }

        /// <summary>
        /// String-encoded flag in cLagerVariation, handled like the other flags that use the
        /// string-bool helpers.
        /// </summary>
        public bool LagerVariation
        {
            get
            {
                return base.DecodeStringBool((int)Columns.LagerVariation);
            }
            set
            {
                base.EncodeStringBool((int)Columns.LagerVariation, value);
            }
        }

        /// <summary>
        /// Raw byte from nDelete, read through GetByte. It is kept as a number, not converted to
        /// bool.
        /// </summary>
        public byte Delete
        {
            get
            {
                return base.GetByte((int)Columns.Delete);
            }
            set
            {
                base[(int)Columns.Delete] = value;
            }
        }

        /// <summary>
        /// Nullable unboxing from dMod: a null slot reads as null and a boxed DateTime reads as its
        /// value.
        /// </summary>
        public DateTime? Mod
        {
            get
            {
                return (DateTime?) base[(int)Columns.Mod];
            }
            set
            {
                base[(int)Columns.Mod] = value;
            }
        }

        /// <summary>
        /// Bound to fPackeinheit; reads go through GetDecimal.
        /// </summary>
        public decimal Packeinheit
        {
            get
            {
                return base.GetDecimal((int)Columns.Packeinheit);
            }
            set
            {
                base[(int)Columns.Packeinheit] = value;
            }
        }

        /// <summary>
        /// The only flag here that goes through DecodeIntBool and EncodeIntBool. This matches its
        /// integer column nVPE rather than a string column.
        /// </summary>
        public bool VPE
        {
            get
            {
                return base.DecodeIntBool((int)Columns.VPE);
            }
            set
            {
                base.EncodeIntBool((int)Columns.VPE, value);
            }
        }

        /// <summary>
        /// Bound to fVPEWert; reads go through GetDecimal.
        /// </summary>
        public decimal VPEWert
        {
            get
            {
                return base.GetDecimal((int)Columns.VPEWert);
            }
            set
            {
                base[(int)Columns.VPEWert] = value;
            }
        }

        /// <summary>
        /// Raw text from cSuchbegriffe, passed through unchanged.
        /// </summary>
        public string Suchbegriffe
        {
            get
            {
                return (string) base[(int)Columns.Suchbegriffe];
            }
            set
            {
                base[(int)Columns.Suchbegriffe] = value;
            }
        }

        public string Taric
        {
            get
            {
                return (string) base[(int)Columns.Taric];
            }
            set
            {
                base[(int)Columns.Taric] = value;
            }
        }

        /// <summary>
        /// Raw text from cHerkunftsland. It is stored as given, with no country lookup or check.
        /// </summary>
        public string Herkunftsland
        {
            get
            {
                return (string) base[(int)Columns.Herkunftsland];
            }
            set
            {
                base[(int)Columns.Herkunftsland] = value;
            }
        }

        /// <summary>
        /// Bound to kSteuerklasse. GetSteuer compares this value with
        /// TSteuersatz.Columns.Steuerklasse to find the rate inside a zone.
        /// </summary>
        public int Steuerklasse
        {
            get
            {
                return base.GetInt32((int)Columns.Steuerklasse);
            }
            set
            {
                base[(int)Columns.Steuerklasse] = value;
            }
        }

        /// <summary>
        /// Nullable date from dErstelldatum. A null slot reads as null.
        /// </summary>
        public DateTime? Erstelldatum
        {
            get
            {
                return (DateTime?) base[(int)Columns.Erstelldatum];
            }
            set
            {
                base[(int)Columns.Erstelldatum] = value;
            }
        }

        /// <summary>
        /// Nullable date from dErscheinungsdatum, unboxed like Erstelldatum.
        /// </summary>
        public DateTime? Erscheinungsdatum
        {
            get
            {
                return (DateTime?) base[(int)Columns.Erscheinungsdatum];
            }
            set
            {
                base[(int)Columns.Erscheinungsdatum] = value;
            }
        }

        /// <summary>
        /// Bound to nSort and read through GetInt32.
        /// </summary>
        public int Sort
        {
            get
            {
                return base.GetInt32((int)Columns.Sort);
            }
            set
            {
                base[(int)Columns.Sort] = value;
            }
        }

        /// <summary>
        /// Id value from kVersandklasse, read through GetInt32.
        /// </summary>
        public int Versandklasse
        {
            get
            {
                return base.GetInt32((int)Columns.Versandklasse);
            }
            set
            {
                base[(int)Columns.Versandklasse] = value;
            }
        }

        /// <summary>
        /// Bound to fArtGewicht. It is a separate column from Gewicht and is read through
        /// GetDecimal.
        /// </summary>
        public decimal ArtGewicht
        {
            get
            {
                return base.GetDecimal((int)Columns.ArtGewicht);
            }
            set
            {
                base[(int)Columns.ArtGewicht] = value;
            }
        }

        public string HAN
        {
            get
            {
                return (string) base[(int)Columns.HAN];
            }
            set
            {
                base[(int)Columns.HAN] = value;
            }
        }

        /// <summary>
        /// Reads and writes the Columns.Name slot, which RegisterColumns binds to cSerie. The
        /// Columns enum has no member named Serie.
        /// </summary>
        public string Serie
        {
            get
            {
                return (string) base[(int)Columns.Name];
            }
            set
            {
                base[(int)Columns.Name] = value;
            }
        }

        public string ISBN
        {
            get
            {
                return (string) base[(int)Columns.ISBN];
            }
            set
            {
                base[(int)Columns.ISBN] = value;
            }
        }

        public string UNNummer
        {
            get
            {
                return (string) base[(int)Columns.UNNummer];
            }
            set
            {
                base[(int)Columns.UNNummer] = value;
            }
        }

        public string Gefahrnr
        {
            get
            {
                return (string) base[(int)Columns.Gefahrnr];
            }
            set
            {
                base[(int)Columns.Gefahrnr] = value;
            }
        }

        /// <summary>
        /// Raw text from cASIN, passed through unchanged.
        /// </summary>
        public string ASIN
        {
            get
            {
                return (string) base[(int)Columns.ASIN];
            }
            set
            {
                base[(int)Columns.ASIN] = value;
            }
        }

        /// <summary>
        /// Id value from kEigenschaftKombi, read through GetInt32.
        /// </summary>
        public int EigenschaftKombi
        {
            get
            {
                return base.GetInt32((int)Columns.EigenschaftKombi);
            }
            set
            {
                base[(int)Columns.EigenschaftKombi] = value;
            }
        }

        /// <summary>
        /// Bound to kVaterArtikel. Columns also reaches this slot through the alias kVaterArtikel.
        /// </summary>
        public int VaterArtikel
        {
            get
            {
                return base.GetInt32((int)Columns.VaterArtikel);
            }
            set
            {
                base[(int)Columns.VaterArtikel] = value;
            }
        }

        /// <summary>
        /// Raw byte from nIstVater, read through GetByte and not decoded into bool. The alias
        /// nIstVater in Columns names the same slot.
        /// </summary>
        public byte IstVater
        {
            get
            {
                return base.GetByte((int)Columns.IstVater);
            }
            set
            {
                base[(int)Columns.IstVater] = value;
            }
        }

        /// <summary>
        /// Raw byte from nIstMindestbestand, kept as a number.
        /// </summary>
        public byte IstMindestbestand
        {
            get
            {
                return base.GetByte((int)Columns.IstMindestbestand);
            }
            set
            {
                base[(int)Columns.IstMindestbestand] = value;
            }
        }

        /// <summary>
        /// Bound to fAbnahmeintervall and read through GetDecimal.
        /// </summary>
        public decimal Abnahmeintervall
        {
            get
            {
                return base.GetDecimal((int)Columns.Abnahmeintervall);
            }
            set
            {
                base[(int)Columns.Abnahmeintervall] = value;
            }
        }

        /// <summary>
        /// Id value from kStueckliste, read through GetInt32.
        /// </summary>
        public int Stueckliste
        {
            get
            {
                return base.GetInt32((int)Columns.Stueckliste);
            }
            set
            {
                base[(int)Columns.Stueckliste] = value;
            }
        }

        /// <summary>
        /// The getter returns the stored UPC when it passes CheckEan and otherwise returns Barcode,
        /// which is itself null unless the barcode passes. For example, a failing UPC with a
        /// passing barcode reads as the barcode. The setter stores values unchecked, so a value
        /// written here can differ from what is read back.
        /// </summary>
        public string UPC
        {
            get
            {
                string value = (string)base[(int)Columns.UPC];
                return CheckEan(value) ? value : Barcode;
            }
            set
            {
                base[(int)Columns.UPC] = value;
            }
        }

        /// <summary>
        /// Id value from kWarengruppe, read through GetInt32.
        /// </summary>
        public int Warengruppe
        {
            get
            {
                return base.GetInt32((int)Columns.Warengruppe);
            }
            set
            {
                base[(int)Columns.Warengruppe] = value;
            }
        }

        public string EPID
        {
            get
            {
                return (string) base[(int)Columns.EPID];
            }
            set
            {
                base[(int)Columns.EPID] = value;
            }
        }

        /// <summary>
        /// Raw byte from nMHD. Like Charge and NichtBestellbar below, it is left as a byte rather
        /// than decoded into bool.
        /// </summary>
        public byte MHD
        {
            get
            {
                return base.GetByte((int)Columns.MHD);
            }
            set
            {
                base[(int)Columns.MHD] = value;
            }
        }

        public byte Charge
        {
            get
            {
                return base.GetByte((int)Columns.Charge);
            }
            set
            {
                base[(int)Columns.Charge] = value;
            }
        }

        public byte NichtBestellbar
        {
            get
            {
                return base.GetByte((int)Columns.NichtBestellbar);
            }
            set
            {
                base[(int)Columns.NichtBestellbar] = value;
            }
        }

        /// <summary>
        /// Bound to fAmazonVK and read through GetDecimal.
        /// </summary>
        public decimal AmazonVK
        {
            get
            {
                return base.GetDecimal((int)Columns.AmazonVK);
            }
            set
            {
                base[(int)Columns.AmazonVK] = value;
            }
        }

        /// <summary>
        /// Raw byte from nPufferTyp. It is stored next to the integer Puffer from nPuffer.
        /// </summary>
        public byte PufferTyp
        {
            get
            {
                return base.GetByte((int)Columns.PufferTyp);
            }
            set
            {
                base[(int)Columns.PufferTyp] = value;
            }
        }

        public int Puffer
        {
            get
            {
                return base.GetInt32((int)Columns.Puffer);
            }
            set
            {
                base[(int)Columns.Puffer] = value;
            }
        }

        /// <summary>
        /// Raw byte from nProzentualePreisStaffelAktiv, read through GetByte.
        /// </summary>
        public byte ProzentualePreisStaffelAktiv
        {
            get
            {
                return base.GetByte((int)Columns.ProzentualePreisStaffelAktiv);
            }
            set
            {
                base[(int)Columns.ProzentualePreisStaffelAktiv] = value;
            }
        }

        public byte SeriennummernVerfolgung
        {
            get
            {
                return base.GetByte((int)Columns.SeriennummernVerfolgung);
            }
            set
            {
                base[(int)Columns.SeriennummernVerfolgung] = value;
            }
        }

        /// <summary>
        /// Id value from kHersteller, read through GetInt32.
        /// </summary>
        public int Hersteller
        {
            get
            {
                return base.GetInt32((int)Columns.Hersteller);
            }
            set
            {
                base[(int)Columns.Hersteller] = value;
            }
        }

        public int LieferStatus
        {
            get
            {
                return base.GetInt32((int)Columns.LieferStatus);
            }
            set
            {
                base[(int)Columns.LieferStatus] = value;
            }
        }

        /// <summary>
        /// Id value from kMassEinheit. Its quantity is the decimal MassMenge below.
        /// </summary>
        public int MassEinheit
        {
            get
            {
                return base.GetInt32((int)Columns.MassEinheit);
            }
            set
            {
                base[(int)Columns.MassEinheit] = value;
            }
        }

        public decimal MassMenge
        {
            get
            {
                return base.GetDecimal((int)Columns.MassMenge);
            }
            set
            {
                base[(int)Columns.MassMenge] = value;
            }
        }

        /// <summary>
        /// Id value from kGrundPreisEinheit. Its quantity is the decimal GrundpreisMenge below.
        /// </summary>
        public int GrundPreisEinheit
        {
            get
            {
                return base.GetInt32((int)Columns.GrundPreisEinheit);
            }
            set
            {
                base[(int)Columns.GrundPreisEinheit] = value;
            }
        }

        public decimal GrundpreisMenge
        {
            get
            {
                return base.GetDecimal((int)Columns.GrundpreisMenge);
            }
            set
            {
                base[(int)Columns.GrundpreisMenge] = value;
            }
        }

        /// <summary>
        /// Bound to fBreite. Hoehe and Laenge follow the same decimal pattern with fHoehe and
        /// fLaenge.
        /// </summary>
        public decimal Breite
        {
            get
            {
                return base.GetDecimal((int)Columns.Breite);
            }
            set
            {
                base[(int)Columns.Breite] = value;
            }
        }

        public decimal Hoehe
        {
            get
            {
                return base.GetDecimal((int)Columns.Hoehe);
            }
            set
            {
                base[(int)Columns.Hoehe] = value;
            }
        }

        public decimal Laenge
        {
            get
            {
                return base.GetDecimal((int)Columns.Laenge);
            }
            set
            {
                base[(int)Columns.Laenge] = value;
            }
        }

        /// <summary>
        /// Id value from kVPEEinheit, read through GetInt32.
        /// </summary>
        public int VPEEinheit
        {
            get
            {
                return base.GetInt32((int)Columns.VPEEinheit);
            }
            set
            {
                base[(int)Columns.VPEEinheit] = value;
            }
        }

        /// <summary>
        /// Bound to nLiefertageWennAusverkauft and read through GetInt32.
        /// </summary>
        public int LiefertageWennAusverkauft
        {
            get
            {
                return base.GetInt32((int)Columns.LiefertageWennAusverkauft);
            }
            set
            {
                base[(int)Columns.LiefertageWennAusverkauft] = value;
            }
        }

        public int VerkaufsEinheit
        {
            get
            {
                return base.GetInt32((int)Columns.VerkaufsEinheit);
            }
            set
            {
                base[(int)Columns.VerkaufsEinheit] = value;
            }
        }

        public int Bearbeitungszeit
        {
            get
            {
                return base.GetInt32((int)Columns.Bearbeitungszeit);
            }
            set
            {
                base[(int)Columns.Bearbeitungszeit] = value;
            }
        }

        /// <summary>
        /// Nullable date from dZulaufVerfuegbarAm. Its quantity is ZulaufVerfuegbarMenge.
        /// </summary>
        public DateTime? ZulaufVerfuegbarAm
        {
            get
            {
                return (DateTime?) base[(int)Columns.ZulaufVerfuegbarAm];
            }
            set
            {
                base[(int)Columns.ZulaufVerfuegbarAm] = value;
            }
        }

        /// <summary>
        /// Raw byte from nAutomatischeLiefertageberechnung, not decoded into bool.
        /// </summary>
        public byte AutomatischeLiefertageberechnung
        {
            get
            {
                return base.GetByte((int)Columns.AutomatischeLiefertageberechnung);
            }
            set
            {
                base[(int)Columns.AutomatischeLiefertageberechnung] = value;
            }
        }

        /// <summary>
        /// Decimal from fLetzterEK. Its date is kept separately in DLetzterEK.
        /// </summary>
        public decimal LetzterEK
        {
            get
            {
                return base.GetDecimal((int)Columns.LetzterEK);
            }
            set
            {
                base[(int)Columns.LetzterEK] = value;
            }
        }

        /// <summary>
        /// Nullable date from dLetzterEK that goes with the LetzterEK amount.
        /// </summary>
        public DateTime? DLetzterEK
        {
            get
            {
                return (DateTime?) base[(int)Columns.DLetzterEK];
            }
            set
            {
                base[(int)Columns.DLetzterEK] = value;
            }
        }

        /// <summary>
        /// Id value from kBenutzerLetzteAenderung, read through GetInt32.
        /// </summary>
        public int BenutzerLetzteAenderung
        {
            get
            {
                return base.GetInt32((int)Columns.BenutzerLetzteAenderung);
            }
            set
            {
                base[(int)Columns.BenutzerLetzteAenderung] = value;
            }
        }

        /// <summary>
        /// Bound to nZulaufVerfuegbarMenge and read as decimal through GetDecimal.
        /// </summary>
        public decimal ZulaufVerfuegbarMenge
        {
            get
            {
                return base.GetDecimal((int)Columns.ZulaufVerfuegbarMenge);
            }
            set
            {
                base[(int)Columns.ZulaufVerfuegbarMenge] = value;
            }
        }

        /// <summary>
        /// Nullable date from dNeuImSortiment. A null slot reads as null.
        /// </summary>
        public DateTime? NeuImSortiment
        {
            get
            {
                return (DateTime?) base[(int)Columns.NeuImSortiment];
            }
            set
            {
                base[(int)Columns.NeuImSortiment] = value;
            }
        }

        /// <summary>
        /// Raw byte from nEbayAbgleich, read through GetByte.
        /// </summary>
        public byte EbayAbgleich
        {
            get
            {
                return base.GetByte((int)Columns.EbayAbgleich);
            }
            set
            {
                base[(int)Columns.EbayAbgleich] = value;
            }
        }

        /// <summary>
        /// Raw text from cAmazonFNSKU, passed through unchanged.
        /// </summary>
        public string AmazonFNSKU
        {
            get
            {
                return (string) base[(int)Columns.AmazonFNSKU];
            }
            set
            {
                base[(int)Columns.AmazonFNSKU] = value;
            }
        }

        /// <summary>
        /// Id value from kZustand, read through GetInt32.
        /// </summary>
        public int Zustand
        {
            get
            {
                return base.GetInt32((int)Columns.Zustand);
            }
            set
            {
                base[(int)Columns.Zustand] = value;
            }
        }

        /// <summary>
        /// Raw text from cJfpid, passed through unchanged.
        /// </summary>
        public string Jfpid
        {
            get
            {
                return (string) base[(int)Columns.Jfpid];
            }
            set
            {
                base[(int)Columns.Jfpid] = value;
            }
        }

        /// <summary>
        /// Bound to nPaketlaufzeitMin. PaketlaufzeitMax below uses nPaketlaufzeitMax in the same
        /// way.
        /// </summary>
        public int PaketlaufzeitMin
        {
            get
            {
                return base.GetInt32((int)Columns.PaketlaufzeitMin);
            }
            set
            {
                base[(int)Columns.PaketlaufzeitMin] = value;
            }
        }

        public int PaketlaufzeitMax
        {
            get
            {
                return base.GetInt32((int)Columns.PaketlaufzeitMax);
            }
            set
            {
                base[(int)Columns.PaketlaufzeitMax] = value;
            }
        }

        #endregion

        #region JTL Init

        /// <summary>
        /// Binds every Columns value to its SQL column in tArtikel, with one call for each member
        /// up to PaketlaufzeitMax. The aliases need no calls of their own because they share these
        /// values. A member added to Columns needs a matching call here; otherwise its slot has no
        /// column name.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn((int)Columns.ID, "kArtikel");
            base.RegisterColumn((int)Columns.ArtNr, "cArtNr");
            base.RegisterColumn((int)Columns.VKNetto, "fVKNetto");
            base.RegisterColumn((int)Columns.UVP, "fUVP");
            base.RegisterColumn((int)Columns.Anmerkung, "cAnmerkung");
            base.RegisterColumn((int)Columns.Preisliste, "cPreisliste");
            base.RegisterColumn((int)Columns.Aktiv, "cAktiv");
            base.RegisterColumn((int)Columns.Lagerbestand, "nLagerbestand");
            base.RegisterColumn((int)Columns.Mindestbestellmaenge, "nMindestbestellmaenge");
            base.RegisterColumn((int)Columns.Barcode, "cBarcode");
            base.RegisterColumn((int)Columns.Erloeskonto, "cErloeskonto");
            base.RegisterColumn((int)Columns.TopArtikel, "cTopArtikel");
            base.RegisterColumn((int)Columns.Inet, "cInet");
            base.RegisterColumn((int)Columns.DelInet, "cDelInet");
            base.RegisterColumn((int)Columns.Gewicht, "fGewicht");
            base.RegisterColumn((int)Columns.Neu, "cNeu");
            base.RegisterColumn((int)Columns.LagerArtikel, "cLagerArtikel");
            base.RegisterColumn((int)Columns.Teilbar, "cTeilbar");
            base.RegisterColumn((int)Columns.LagerAktiv, "cLagerAktiv");
            base.RegisterColumn((int)Columns.LagerKleinerNull, "cLagerKleinerNull");
            base.RegisterColumn((int)Columns.Midestbestand, "nMidestbestand");
            base.RegisterColumn((int)Columns.EKNetto, "fEKNetto");
            base.RegisterColumn((int)Columns.EbayPreis, "fEbayPreis");
            base.RegisterColumn((int)Columns.LagerVariation, "cLagerVariation");
            base.RegisterColumn((int)Columns.Delete, "nDelete");
            base.RegisterColumn((int)Columns.Mod, "dMod");
            base.RegisterColumn((int)Columns.Packeinheit, "fPackeinheit");
            // nVPE is the integer column that the VPE property reads through DecodeIntBool.
            base.RegisterColumn((int)Columns.VPE, "nVPE");
            base.RegisterColumn((int)Columns.VPEWert, "fVPEWert");
            base.RegisterColumn((int)Columns.Suchbegriffe, "cSuchbegriffe");
            base.RegisterColumn((int)Columns.Taric, "cTaric");
            base.RegisterColumn((int)Columns.Herkunftsland, "cHerkunftsland");
            base.RegisterColumn((int)Columns.Steuerklasse, "kSteuerklasse");
            base.RegisterColumn((int)Columns.Erstelldatum, "dErstelldatum");
            base.RegisterColumn((int)Columns.Erscheinungsdatum, "dErscheinungsdatum");
            base.RegisterColumn((int)Columns.Sort, "nSort");
            base.RegisterColumn((int)Columns.Versandklasse, "kVersandklasse");
            base.RegisterColumn((int)Columns.ArtGewicht, "fArtGewicht");
            base.RegisterColumn((int)Columns.HAN, "cHAN");
            // The Name member is registered under cSerie, the slot that the Serie property reads
            // and writes.
            base.RegisterColumn((int)Columns.Name, "cSerie");
            base.RegisterColumn((int)Columns.ISBN, "cISBN");
            base.RegisterColumn((int)Columns.UNNummer, "cUNNummer");
            base.RegisterColumn((int)Columns.Gefahrnr, "cGefahrnr");
            base.RegisterColumn((int)Columns.ASIN, "cASIN");
            base.RegisterColumn((int)Columns.EigenschaftKombi, "kEigenschaftKombi");
            base.RegisterColumn((int)Columns.VaterArtikel, "kVaterArtikel");
            base.RegisterColumn((int)Columns.IstVater, "nIstVater");
            base.RegisterColumn((int)Columns.IstMindestbestand, "nIstMindestbestand");
            base.RegisterColumn((int)Columns.Abnahmeintervall, "fAbnahmeintervall");
            base.RegisterColumn((int)Columns.Stueckliste, "kStueckliste");
            base.RegisterColumn((int)Columns.UPC, "cUPC");
            base.RegisterColumn((int)Columns.Warengruppe, "kWarengruppe");
            base.RegisterColumn((int)Columns.EPID, "cEPID");
            base.RegisterColumn((int)Columns.MHD, "nMHD");
            base.RegisterColumn((int)Columns.Charge, "nCharge");
            base.RegisterColumn((int)Columns.NichtBestellbar, "nNichtBestellbar");
            base.RegisterColumn((int)Columns.AmazonVK, "fAmazonVK");
            base.RegisterColumn((int)Columns.PufferTyp, "nPufferTyp");
            base.RegisterColumn((int)Columns.Puffer, "nPuffer");
            base.RegisterColumn((int)Columns.ProzentualePreisStaffelAktiv, "nProzentualePreisStaffelAktiv");
            base.RegisterColumn((int)Columns.SeriennummernVerfolgung, "nSeriennummernVerfolgung");
            base.RegisterColumn((int)Columns.Hersteller, "kHersteller");
            base.RegisterColumn((int)Columns.LieferStatus, "kLieferStatus");
            base.RegisterColumn((int)Columns.MassEinheit, "kMassEinheit");
            base.RegisterColumn((int)Columns.MassMenge, "fMassMenge");
            base.RegisterColumn((int)Columns.GrundPreisEinheit, "kGrundPreisEinheit");
            base.RegisterColumn((int)Columns.GrundpreisMenge, "fGrundpreisMenge");
            base.RegisterColumn((int)Columns.Breite, "fBreite");
            base.RegisterColumn((int)Columns.Hoehe, "fHoehe");
            base.RegisterColumn((int)Columns.Laenge, "fLaenge");
            base.RegisterColumn((int)Columns.VPEEinheit, "kVPEEinheit");
            base.RegisterColumn((int)Columns.LiefertageWennAusverkauft, "nLiefertageWennAusverkauft");
            base.RegisterColumn((int)Columns.VerkaufsEinheit, "kVerkaufsEinheit");
            base.RegisterColumn((int)Columns.Bearbeitungszeit, "nBearbeitungszeit");
            base.RegisterColumn((int)Columns.ZulaufVerfuegbarAm, "dZulaufVerfuegbarAm");
            base.RegisterColumn((int)Columns.AutomatischeLiefertageberechnung, "nAutomatischeLiefertageberechnung");
            base.RegisterColumn((int)Columns.LetzterEK, "fLetzterEK");
            base.RegisterColumn((int)Columns.DLetzterEK, "dLetzterEK");
            base.RegisterColumn((int)Columns.BenutzerLetzteAenderung, "kBenutzerLetzteAenderung");
            base.RegisterColumn((int)Columns.ZulaufVerfuegbarMenge, "nZulaufVerfuegbarMenge");
            base.RegisterColumn((int)Columns.NeuImSortiment, "dNeuImSortiment");
            base.RegisterColumn((int)Columns.EbayAbgleich, "nEbayAbgleich");
            base.RegisterColumn((int)Columns.AmazonFNSKU, "cAmazonFNSKU");
            base.RegisterColumn((int)Columns.Zustand, "kZustand");
            base.RegisterColumn((int)Columns.Jfpid, "cJfpid");
            base.RegisterColumn((int)Columns.PaketlaufzeitMin, "nPaketlaufzeitMin");
            base.RegisterColumn((int)Columns.PaketlaufzeitMax, "nPaketlaufzeitMax");
        }

        /// <summary>
        /// Passes the Columns enum type, aliases included, to the WawiTable constructor, so the
        /// base class receives the whole column set as one type.
        /// </summary>
        public TArtikel() : base(typeof(Columns))
        {
        }
      #endregion
    }
}
