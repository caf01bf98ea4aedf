/*
 * Maps rows of teigenschaftwert, each linked to a teigenschaft row through kEigenschaft, and
 * converts them into Eigenschaftswert objects. Convert copies a subset of the columns without any
 * database access. ConvertWithImage runs Convert, then passes the result to
 * TEigenschaftWertPict.AddImages together with both connectors and the owning property.
 * AufpreisNetto, GewichtDiff, Sort, Packeinheit and Inet can be read and written but are not
 * copied by Convert.
 */
using System;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TEigenschaftwert : WawiTable, ITransformable<Eigenschaftswert>
    {
        /// <summary>
        /// Indices run from ID at 0 to Inet at 12 and match the RegisterColumns calls one to one.
        /// </summary>
        public enum Columns
        {
            ID,
            Eigenschaft,
            Name,
            Aufpreis,
            AufpreisNetto,
            GewichtDiff,
            ArtNr,
            Sort,
            Lagerbestand,
            Packeinheit,
            Barcode,
            Aktiv,
            Inet
        }

        public TEigenschaftwert() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "teigenschaftwert"; }
        }

        public long Eigenschaft
        {
            get { return this.GetInt64((int)Columns.Eigenschaft); }
            set { this[(int)Columns.Eigenschaft] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        /// <summary>
        /// Aufpreis is read as a decimal and goes unchanged into the converted value. AufpreisNetto
        /// is mapped but not used by Convert.
        /// </summary>
        public Decimal Aufpreis
        {
            get { return this.GetDecimal((int)Columns.Aufpreis); }
            set { this[(int)Columns.Aufpreis] = value; }
        }

        public Decimal AufpreisNetto
        {
            get { return this.GetDecimal((int)Columns.AufpreisNetto); }
            set { this[(int)Columns.AufpreisNetto] = value; }
        }

        public float GewichtDiff
        {
            get { return this.GetSingle((int)Columns.GewichtDiff); }
            set { this[(int)Columns.GewichtDiff] = value; }
        }

        public string ArtNr
        {
            get { return (string)this[(int)Columns.ArtNr]; }
            set { this[(int)Columns.ArtNr] = value; }
        }

        public int Sort
        {
            get { return this.GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }

        public float Lagerbestand
        {
            get { return this.GetSingle((int)Columns.Lagerbestand); }
            set { this[(int)Columns.Lagerbestand] = value; }
        }

        public float Packeinheit
        {
            get { return this.GetSingle((int)Columns.Packeinheit); }
            set { this[(int)Columns.Packeinheit] = value; }
        }

        public string Barcode
        {
            get { return (string)this[(int)Columns.Barcode]; }
            set { this[(int)Columns.Barcode] = value; }
        }

        public string Aktiv
        {
            get { return (string)this[(int) Columns.Aktiv]; }
            set { this[(int) Columns.Aktiv] = value; }
        }

        public string Inet
        {
            get { return (string)this[(int)Columns.Inet]; }
            set { this[(int)Columns.Inet] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kEigenschaftWert");
            RegisterColumn((int) Columns.Eigenschaft, "kEigenschaft");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Aufpreis, "fAufpreis");
            RegisterColumn((int) Columns.AufpreisNetto, "fAufpreisNetto");
            RegisterColumn((int) Columns.GewichtDiff, "fGewichtDiff");
            RegisterColumn((int) Columns.ArtNr, "cArtNr");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Lagerbestand, "fLagerbestand");
            RegisterColumn((int)Columns.Packeinheit, "fPackeinheit");
            RegisterColumn((int)Columns.Barcode, "cBarcode");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
            RegisterColumn((int)Columns.Inet, "cInet");
        }

        /// <summary>
        /// Needs the unicorn connector as well as wawi because AddImages takes both. The
        /// Eigenschaftswert built by Convert is handed to AddImages and that same instance is
        /// returned.
        /// </summary>
        public Eigenschaftswert ConvertWithImage(Common.Database.DatabaseConnector unicorn, Common.Database.DatabaseConnector wawi, EigenschaftBase eigenschaftBase)
        {
            var r = Convert();
            TEigenschaftWertPict.AddImages(unicorn, wawi, eigenschaftBase, r);
            return r;
        }

        public Eigenschaftswert Convert()
        {
            var r = new Eigenschaftswert();
            r.WawiId = Id;
            // Aktiv is stored as text. When DecodeBool yields null, the value counts as inactive.
            r.Aktiv = Aktiv.DecodeBool() ?? false;
            r.Wert = Name;
            r.Aufpreis = Aufpreis;
            r.ArtNr = ArtNr;
            // Float-to-decimal cast: 12.5f becomes 12.5m, while a NaN or infinite stock value
            // throws OverflowException.
            r.Lagerbestand = (decimal)Lagerbestand;
            // The Barcode column is what becomes the Ean.
            r.Ean = Barcode;
            return r;
        }
    }
}
