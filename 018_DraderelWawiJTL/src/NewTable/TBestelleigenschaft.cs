/*
 * Maps the order item property table onto typed properties. Each row ties together an order
 * position, an article, a property and a property value, and carries the property name, the value
 * text and a net price. Every accessor indexes by its Columns ordinal, and RegisterColumns binds
 * those ordinals to database column names. Both lists must therefore stay in the same order, or
 * properties would read and write the wrong columns.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TBestelleigenschaft : WawiTable
    {
        public enum Columns
        {
            ID,
            EigenschaftWert,
            BestellPos,
            Artikel,
            NettoPreis,
            Wert,
            Name,
            Eigenschaft,
        }

        public TBestelleigenschaft() : base(typeof(Columns)) { }

        public override string TableName
        {
            get { return "tbestelleigenschaft"; }
        }

        public int EigenschaftWert
        {
            get { return GetInt32((int)Columns.EigenschaftWert); }
            set { this[(int)Columns.EigenschaftWert] = value; }
        }

        public int BestellPos
        {
            get { return GetInt32((int)Columns.BestellPos); }
            set { this[(int)Columns.BestellPos] = value; }
        }

        public int Artikel
        {
            get { return GetInt32((int)Columns.Artikel); }
            set { this[(int)Columns.Artikel] = value; }
        }

        /// <summary>
        /// Read through GetDecimal from fNettoPreis, which is registered at index 4.
        /// </summary>
        public decimal NettoPreis
        {
            get { return GetDecimal((int)Columns.NettoPreis); }
            set { this[(int)Columns.NettoPreis] = value; }
        }

        /// <summary>
        /// Wert and Name are cast straight from the indexer, unlike the numeric members, which go
        /// through the typed getters.
        /// </summary>
        public string Wert
        {
            get { return (string)this[(int)Columns.Wert]; }
            set { this[(int)Columns.Wert] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public int Eigenschaft
        {
            get { return GetInt32((int)Columns.Eigenschaft); }
            set { this[(int)Columns.Eigenschaft] = value; }
        }

        /// <summary>
        /// For example, Columns.Eigenschaft is 7, so the Eigenschaft property reads and writes
        /// kEigenschaft, while ID at 0 maps to the row key kBestellEigenschaft.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kBestellEigenschaft");
            base.RegisterColumn(1, "kEigenschaftWert");
            base.RegisterColumn(2, "kBestellPos");
            base.RegisterColumn(3, "kArtikel");
            base.RegisterColumn(4, "fNettoPreis");
            base.RegisterColumn(5, "cWert");
            base.RegisterColumn(6, "cName");
            base.RegisterColumn(7, "kEigenschaft");
        }
    }
}
