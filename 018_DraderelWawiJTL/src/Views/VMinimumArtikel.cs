/*
 * Exposes rows of "fCreateMinimumArtikel" as typed properties over WawiTable's indexed storage.
 * Each property reads and writes one slot by number, RegisterColumns binds the same numbers to
 * source column names, and the Columns enum passed to the base constructor lists them in the same
 * order. All three must stay aligned whenever a column is added or moved.
 */
using Draderel.Wawi.JTL.Table;
using System;

namespace Draderel.Wawi.JTL.Views
{
    public class VMinimumArtikel : WawiTable
    {
        /// <summary>
        /// Being protected, this constructor can only be called from this class or from a class
        /// derived from it.
        /// </summary>
        protected VMinimumArtikel()
            : base(typeof(Columns))
        {
        }        

        public override string TableName { get { return "fCreateMinimumArtikel"; } }

        /// <summary>
        /// Slot 0 is bound to "artikel_WawiId"; integer and decimal slots are read through base
        /// helpers instead of a direct cast.
        /// </summary>
        public Int64 Artikel { get { return GetInt64(0); } set { this[0] = value; } }

        /// <summary>
        /// This is a direct cast, so a stored value that is neither a string nor null throws
        /// InvalidCastException.
        /// </summary>
        public String Artikelnummer { get { return (String)this[1]; } set { this[1] = value; } }

        public String Name { get { return (String)this[2]; } set { this[2] = value; } }
        
        public String Taric { get { return (String)this[3]; } set { this[3] = value; } }

        public String Herkunftsland { get { return (String)this[4]; } set { this[4] = value; } }

        public Int64 ArtikelGewicht { get { return GetInt64(5); } set { this[5] = value; } }

        /// <summary>
        /// Slot 6 holds the flag as a string, and the base DecodeStringBool and EncodeStringBool
        /// helpers convert it in both directions.
        /// </summary>
        public Boolean StockPolicy { get { return DecodeStringBool(6); } set { EncodeStringBool(6, value); } }

        public String Ean { get { return (String)this[7]; } set { this[7] = value; } }

        public String Isbn { get { return (String)this[8]; } set { this[8] = value; } }

        public String Mpn { get { return (String)this[9]; } set { this[9] = value; } }

        public String Lieferstatus { get { return (String)this[10]; } set { this[10] = value; } }

        public Decimal MwSt { get { return GetDecimal(11); } set { this[11] = value; } }

        public Decimal Preis { get { return GetDecimal(12); } set { this[12] = value; } }

        public Decimal EkNetto { get { return GetDecimal(13); } set { this[13] = value; } }

        public Int64 HerstellerId { get { return GetInt64(14); } set { this[14] = value; } }

        public String HerstellerName { get { return (String)this[15]; } set { this[15] = value; } }

        public String HerstellerBeschreibung { get { return (String)this[16]; } set { this[16] = value; } }

        public String HerstellerHomepage { get { return (String)this[17]; } set { this[17] = value; } }

        /// <summary>
        /// Slot 18 is registered as "artikel_lager" after the hersteller columns, not next to the
        /// other artikel fields.
        /// </summary>
        public Decimal Lager { get { return GetDecimal(18); }  set { this[18] = value; } }

        public Int64 Eigenschaften { get { return GetInt64(19); } set { this[19] = value; } }

        public Int64 ArtikelBilder { get { return GetInt64(20); } set { this[20] = value; } }

        /// <summary>
        /// Slot 21 is the second string-encoded flag and is handled the same way as StockPolicy.
        /// </summary>
        public Boolean HatDropshippingLieferant { get { return DecodeStringBool(21); } set { EncodeStringBool(21, value); } }

        /// <summary>
        /// These indexes must match the property indexes and the enum positions: HerstellerId reads
        /// slot 14, Columns.HerstellerId is 14, and slot 14 is registered here as
        /// "hersteller_WawiId".
        /// </summary>
        protected override void RegisterColumns()
        {
            this.RegisterColumn(0, "artikel_WawiId");
            this.RegisterColumn(1, "artikel_Artikelnummer");
            this.RegisterColumn(2, "artikel_Name");
            this.RegisterColumn(3, "artikel_Taric");
            this.RegisterColumn(4, "artikel_Herkunftsland");
            this.RegisterColumn(5, "artikel_ArtikelGewicht");
            this.RegisterColumn(6, "artikel_StockPolicyWawi");
            this.RegisterColumn(7, "artikel_Ean");
            this.RegisterColumn(8, "artikel_Isbn");
            this.RegisterColumn(9, "artikel_Mpn");
            this.RegisterColumn(10, "artikel_Lieferstatus");
            this.RegisterColumn(11, "artikel_MwSt");
            this.RegisterColumn(12, "artikel_Preis");
            this.RegisterColumn(13, "artikel_EKNetto");
            // hersteller
            this.RegisterColumn(14, "hersteller_WawiId");
            this.RegisterColumn(15, "hersteller_Name");
            this.RegisterColumn(16, "hersteller_Beschreibung");
            this.RegisterColumn(17, "hersteller_Homepage");
            this.RegisterColumn(18, "artikel_lager");
            this.RegisterColumn(19, "eigenschaft_Anzahl");
            this.RegisterColumn(20, "artikelbild_Anzahl");
            this.RegisterColumn(21, "artikel_HatDropshippingLieferant");
        }

        /// <summary>
        /// Members take the values 0 to 21 in declaration order, so inserting one shifts the value
        /// of every later member.
        /// </summary>
        public enum Columns
        {
            Artikel,
            Artikelnummer,
            Name,
            Taric,
            Herkunftsland,
            ArtikelGewicht,
            StockPolicy,
            Ean,
            Isbn,
            Mpn,
            Lieferstatus,
            MwSt,
            Preis,
            EkNetto,
            HerstellerId,
            HerstellerName,
            HerstellerBeschreibung,
            HerstellerHomepage,
            Lager,
            Eigenschaften,
            ArtikelBilder,
            HatDropshippingLieferant
        }

    }

}
