/*
 * Maps a row of teigenschaftwert, one value of a property with its price, stock and article
 * columns, and turns it into the exchange type Eigenschaftswert. Convert takes the value's display
 * text from TEigenschaftWertSprache. It prefers the requested language, then the standard
 * language, then any language. ConvertWithImage runs Convert first and then has
 * TEigenschaftWertPict attach pictures, which need the WawiId and Wert that Convert has just set.
 */
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TEigenschaftwert : WawiTable
    {
        public TEigenschaftwert() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "teigenschaftwert"; }
        }

        public int Eigenschaft
        {
            get { return GetInt32((int) Columns.Eigenschaft); }
            set { this[(int) Columns.Eigenschaft] = value; }
        }

        public decimal Aufpreis
        {
            get { return GetDecimal((int) Columns.Aufpreis); }
            set { this[(int) Columns.Aufpreis] = value; }
        }

        public decimal AufpreisNetto
        {
            get { return GetDecimal((int) Columns.AufpreisNetto); }
            set { this[(int) Columns.AufpreisNetto] = value; }
        }

        public decimal GewichtDiff
        {
            get { return GetDecimal((int) Columns.GewichtDiff); }
            set { this[(int) Columns.GewichtDiff] = value; }
        }

        public string ArtNr
        {
            get { return (string) this[(int) Columns.ArtNr]; }
            set { this[(int) Columns.ArtNr] = value; }
        }

        public int Sort
        {
            get { return GetInt32((int) Columns.Sort); }
            set { this[(int) Columns.Sort] = value; }
        }

        public decimal Lagerbestand
        {
            get { return GetDecimal((int) Columns.Lagerbestand); }
            set { this[(int) Columns.Lagerbestand] = value; }
        }
        
        public decimal Packeinheit {
            get { return GetDecimal((int)Columns.Packeinheit); }
            set { this[(int)Columns.Packeinheit] = value; }
        }

        public string Barcode
        {
            get { return (string) this[(int) Columns.Barcode]; }
            set { this[(int) Columns.Barcode] = value; }
        }

        /// <summary>
        /// Stored as text; Convert turns it into a bool with TextUtils.DecodeBool, passing true as
        /// the second argument.
        /// </summary>
        public string Aktiv
        {
            get { return (string) this[(int) Columns.Aktiv]; }
            set { this[(int) Columns.Aktiv] = value; }
        }

        public string Inet
        {
            get { return (string) this[(int) Columns.Inet]; }
            set { this[(int) Columns.Inet] = value; }
        }

        /// <summary>
        /// Each member's value is the slot index used by the properties and by RegisterColumns
        /// below.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            Eigenschaft = 1,
            Aufpreis = 2,
            AufpreisNetto = 3,
            GewichtDiff = 4,
            ArtNr = 5,
            Sort = 6,
            Lagerbestand = 7,
            Packeinheit = 8,
            Barcode = 9,
            Aktiv = 10,
            Inet = 11
        }

        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kEigenschaftWert");
            RegisterColumn(1, "kEigenschaft");
            RegisterColumn(2, "fAufpreis");
            RegisterColumn(3, "fAufpreisNetto");
            RegisterColumn(4, "fGewichtDiff");
            RegisterColumn(5, "cArtNr");
            RegisterColumn(6, "nSort");
            RegisterColumn(7, "fLagerbestand");
            RegisterColumn(8, "fPackeinheit");
            RegisterColumn(9, "cBarcode");
            RegisterColumn(10, "cAktiv");
            RegisterColumn(11, "cInet");
        }
        
        /// <summary>
        /// The shop argument is only passed through to AddImages.
        /// </summary>
        public Eigenschaftswert ConvertWithImage(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, EigenschaftBase eigenschaftBase, Sprache sprache = null)
        {
            // Must run before AddImages: the image lookup queries by the returned WawiId, and each
            // image description is built from its Wert.
            var eigenschaftswert = Convert(wawi, sprache);

            TEigenschaftWertPict.AddImages(unicorn, wawi, shop, eigenschaftBase, eigenschaftswert);

            return eigenschaftswert;
        }
        
        public Eigenschaftswert Convert(DatabaseConnector wawi, Sprache sprache)
        {
            TEigenschaftWertSprache wertSprache = null;

            try
            {
                // With no language given the standard language is used, and that choice is also
                // what ends up in the result's Sprache.
                if (sprache == null)
                    sprache = TSpracheUsed.GetStandard(wawi);

                if (sprache != null) {
                    // The language is matched against the database's entries, because only the
                    // matched entry's WawiId is what kSprache holds.
                    var lang = TSpracheUsed.FindByIso(wawi, sprache);

                    if (lang != null) {
                        wertSprache = wawi.Select<TEigenschaftWertSprache>()
                            .Where(TEigenschaftWertSprache.Columns.EigenschaftWert, Id)
                            .Where(TEigenschaftWertSprache.Columns.Sprache, lang.WawiId)
                            .ExecuteFirst();
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failed language lookup is only logged, and control continues to the fallback
                // query below.
                Common.Logging.Log.Warning(e);
            }

            // Fallback when no row exists for the chosen language or the lookup failed: take the
            // first text row for this value in any language. A value with only an English row
            // still gets that text when German was asked for.
            if (wertSprache == null)
                wertSprache = wawi.Select<TEigenschaftWertSprache>()
                    .Where(TEigenschaftWertSprache.Columns.EigenschaftWert, Id)
                    .ExecuteFirst();

            // If the value has no text row at all, Wert ends up null.
            var name = wertSprache != null ? wertSprache.Name : null;

            // Only these columns are carried over: AufpreisNetto, GewichtDiff, Sort, Packeinheit
            // and Inet are not, and Barcode is exposed as Ean. Sprache holds the requested or
            // standard language even when Wert came from the fallback row.
            return new Eigenschaftswert
            {
                WawiId = Id,
                Aktiv = TextUtils.DecodeBool(Aktiv, true),
                Wert = name,
                Aufpreis = Aufpreis,
                ArtNr = ArtNr,
                Lagerbestand = Lagerbestand,
                Ean = Barcode,
                Sprache = sprache
            };
        }

    }
}
