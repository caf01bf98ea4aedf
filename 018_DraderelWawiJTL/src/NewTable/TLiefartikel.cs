/*
 * Maps rows of the tliefartikel table onto a WawiTable subclass. Each row ties an article key
 * (tArtikel_kArtikel) to a supplier key (tLieferant_kLieferant) and adds price, quantity, time and
 * flag columns. The Columns enum gives each column a slot, RegisterColumns binds every slot to its
 * database name, and each typed property reads and writes its column through the base class by
 * that slot. Numeric columns are read with GetInt32, GetDecimal or GetByte, strings are read
 * through the indexer, and every setter writes through the indexer.
 */
namespace Draderel.Wawi.JTL.NewTable
{
    using System;

    public sealed class TLiefartikel:WawiTable
    {
          
        #region Konstruktoren
          
        /// <summary>
        /// Hands the Columns enum type to WawiTable; this is the same enum that RegisterColumns
        /// uses to bind the slots.
        /// </summary>
        public TLiefartikel() : base(typeof (Columns))
        {
        }
          
        #endregion
          
        #region Tabellen Info
          
        public override string TableName
        {
            get { return "tliefartikel"; }
        }
          
        /// <summary>
        /// Slots follow declaration order, so ID is 0 and LieferzeitAusLieferant is 24. Every
        /// reference in this class goes through a member name, so a new column needs an enum
        /// member, a RegisterColumn line and, if it should be typed, a property.
        /// </summary>
        public enum Columns {       
        ID,
        ArtikelKArtikel,
        LieferantKLieferant,
        EkBrutto,
        EkNetto,
        LiefArtNr,
        Waehrung,
        LiefFrist,
        Lieferbar,
        Sonstiges,
        Standard,
        MindestAbnahme,
        AbnahmeIntervall,
        Lagerbestand,
        Lieferzeit,
        DropShipping,
        DropShippingStandard,
        Name,
        DurchschnittlicheLieferzeit,
        LagerBeachten,
        LbGeaendert,
        VPEEinheit,
        VPEMenge,
        MwSt,
        LieferzeitAusLieferant
        }
        
        /// <summary>
        /// Binds all 25 slots, including ID, to their column names; ID gets no typed property in
        /// this class.
        /// </summary>
        protected override void RegisterColumns() {
            RegisterColumn((int)Columns.ID, "kLiefArtikel");
            RegisterColumn((int)Columns.ArtikelKArtikel, "tArtikel_kArtikel");
            RegisterColumn((int)Columns.LieferantKLieferant, "tLieferant_kLieferant");
            RegisterColumn((int)Columns.EkBrutto, "fEKBrutto");
            RegisterColumn((int)Columns.EkNetto, "fEKNetto");
            RegisterColumn((int)Columns.LiefArtNr, "cLiefArtNr");
            RegisterColumn((int)Columns.Waehrung, "cWaehrung");
            RegisterColumn((int)Columns.LiefFrist, "cLiefFrist");
            RegisterColumn((int)Columns.Lieferbar, "nLieferbar");
            RegisterColumn((int)Columns.Sonstiges, "cSonstiges");
            RegisterColumn((int)Columns.Standard, "nStandard");
            RegisterColumn((int)Columns.MindestAbnahme, "nMindestAbnahme");
            RegisterColumn((int)Columns.AbnahmeIntervall, "nAbnahmeIntervall");
            RegisterColumn((int)Columns.Lagerbestand, "fLagerbestand");
            RegisterColumn((int)Columns.Lieferzeit, "nLieferzeit");
            RegisterColumn((int)Columns.DropShipping, "nDropShipping");
            RegisterColumn((int)Columns.DropShippingStandard, "nDropShippingStandard");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.DurchschnittlicheLieferzeit, "fDurchschnittlicheLieferzeit");
            RegisterColumn((int)Columns.LagerBeachten, "nLagerBeachten");
            RegisterColumn((int)Columns.LbGeaendert, "dLBGeaendert");
            RegisterColumn((int)Columns.VPEEinheit, "cVPEEinheit");
            RegisterColumn((int)Columns.VPEMenge, "nVPEMenge");
            RegisterColumn((int)Columns.MwSt, "fMwSt");
            RegisterColumn((int)Columns.LieferzeitAusLieferant, "nLieferzeitAusLieferant");
        }
        #endregion

        #region Getter/Setter für Eigenschaften
        /// <summary>
        /// The key columns are read as int. The int cast on the enum member is needed only by the
        /// Get methods, which take a slot number; the indexer accepts the enum member directly.
        /// </summary>
        public int ArtikelKArtikel {
            get { return base.GetInt32((int)Columns.ArtikelKArtikel); }
            set { base[Columns.ArtikelKArtikel] = value; }
        }
        
        public int LieferantKLieferant {
            get { return base.GetInt32((int)Columns.LieferantKLieferant); }
            set { base[Columns.LieferantKLieferant] = value; }
        }
        
        /// <summary>
        /// EkBrutto and EkNetto are stored independently; nothing in this class derives one from
        /// the other or from MwSt.
        /// </summary>
        public decimal EkBrutto {
            get { return base.GetDecimal((int)Columns.EkBrutto); }
            set { base[Columns.EkBrutto] = value; }
        }
        
        public decimal EkNetto {
            get { return base.GetDecimal((int)Columns.EkNetto); }
            set { base[Columns.EkNetto] = value; }
        }
        
        /// <summary>
        /// LiefArtNr is a string, so supplier article numbers keep letters and leading zeros as
        /// written.
        /// </summary>
        public string LiefArtNr {
            get { return base[Columns.LiefArtNr]; }
            set { base[Columns.LiefArtNr] = value; }
        }
        
        public string Waehrung {
            get { return base[Columns.Waehrung]; }
            set { base[Columns.Waehrung] = value; }
        }
        
        public string LiefFrist {
            get { return base[Columns.LiefFrist]; }
            set { base[Columns.LiefFrist] = value; }
        }
        
        /// <summary>
        /// Lieferbar is read as an int, unlike nStandard, nDropShipping, nDropShippingStandard,
        /// nLagerBeachten and nLieferzeitAusLieferant, which are read as bytes.
        /// </summary>
        public int Lieferbar {
            get { return base.GetInt32((int)Columns.Lieferbar); }
            set { base[Columns.Lieferbar] = value; }
        }
        
        public string Sonstiges {
            get { return base[Columns.Sonstiges]; }
            set { base[Columns.Sonstiges] = value; }
        }
        
        public byte Standard {
            get { return base.GetByte((int)Columns.Standard); }
            set { base[Columns.Standard] = value; }
        }
        
        public int MindestAbnahme {
            get { return base.GetInt32((int)Columns.MindestAbnahme); }
            set { base[Columns.MindestAbnahme] = value; }
        }
        
        /// <summary>
        /// AbnahmeIntervall is a decimal while MindestAbnahme is an int, so the interval can hold
        /// fractions and the minimum cannot.
        /// </summary>
        public decimal AbnahmeIntervall {
            get { return base.GetDecimal((int)Columns.AbnahmeIntervall); }
            set { base[Columns.AbnahmeIntervall] = value; }
        }
        
        public decimal Lagerbestand {
            get { return base.GetDecimal((int)Columns.Lagerbestand); }
            set { base[Columns.Lagerbestand] = value; }
        }
        
        /// <summary>
        /// Lieferzeit is a whole int, while DurchschnittlicheLieferzeit is a decimal and can hold
        /// fractions.
        /// </summary>
        public int Lieferzeit {
            get { return base.GetInt32((int)Columns.Lieferzeit); }
            set { base[Columns.Lieferzeit] = value; }
        }
        
        public byte DropShipping {
            get { return base.GetByte((int)Columns.DropShipping); }
            set { base[Columns.DropShipping] = value; }
        }
        
        public byte DropShippingStandard {
            get { return base.GetByte((int)Columns.DropShippingStandard); }
            set { base[Columns.DropShippingStandard] = value; }
        }
        
        public string Name {
            get { return base[Columns.Name]; }
            set { base[Columns.Name] = value; }
        }
        
        public decimal DurchschnittlicheLieferzeit {
            get { return base.GetDecimal((int)Columns.DurchschnittlicheLieferzeit); }
            set { base[Columns.DurchschnittlicheLieferzeit] = value; }
        }
        
        public byte LagerBeachten {
            get { return base.GetByte((int)Columns.LagerBeachten); }
            set { base[Columns.LagerBeachten] = value; }
        }
        
        public Nullable<DateTime> LbGeaendert {
            get { return (Nullable<DateTime>)(object)base[Columns.LbGeaendert]; }
            set { base[Columns.LbGeaendert] = value; }
        }
        
        public string VPEEinheit {
            get { return base[Columns.VPEEinheit]; }
            set { base[Columns.VPEEinheit] = value; }
        }
        
        /// <summary>
        /// VPEMenge is an int, even though Lagerbestand and AbnahmeIntervall are decimals.
        /// </summary>
        public int VPEMenge {
            get { return base.GetInt32((int)Columns.VPEMenge); }
            set { base[Columns.VPEMenge] = value; }
        }
        
        /// <summary>
        /// MwSt is returned exactly as GetDecimal reads it from fMwSt, with no scaling or rounding
        /// in this class.
        /// </summary>
        public decimal MwSt {
            get { return base.GetDecimal((int)Columns.MwSt); }
            set { base[Columns.MwSt] = value; }
        }
        
        public byte LieferzeitAusLieferant {
            get { return base.GetByte((int)Columns.LieferzeitAusLieferant); }
            set { base[Columns.LieferzeitAusLieferant] = value; }
        }
        #endregion
    }
}
