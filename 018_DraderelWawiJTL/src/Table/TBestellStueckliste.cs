/*
 * Maps rows of tBestellStueckliste onto typed properties: an order-position key, a Stueckliste
 * key, an article key and a float quantity. RegisterColumns binds each Columns index to its
 * database name. Every getter and setter passes that same index to the inherited indexer or to
 * GetInt32 and GetSingle, so registration and access stay in step as long as both use the same
 * enum member.
 */
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TBestellStueckliste : WawiTable
    {
        public enum Columns
        {
            BestellPos,
            Stueckliste,
            Artikel,
            Anzahl,
            /// <summary>
            /// Alias with the same value 0 as BestellPos, so Columns.kBestellPos reaches the
            /// kBestellPos column without adding a fifth index.
            /// </summary>
            kBestellPos = BestellPos
        }

        public TBestellStueckliste() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tBestellStueckliste"; }
        }

        /// <summary>
        /// Reports no Id column. The enum has no ID member either, unlike the other tables here, so
        /// rows are read and written only through the three key columns and the quantity.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
        }

        public int BestellPos
        {
            get { return this.GetInt32((int) Columns.BestellPos); }
            set { this[(int) Columns.BestellPos] = value; }
        }

        public int Stueckliste
        {
            get { return this.GetInt32((int) Columns.Stueckliste); }
            set { this[(int) Columns.Stueckliste] = value; }
        }

        public int Artikel
        {
            get { return this.GetInt32((int) Columns.Artikel); }
            set { this[(int) Columns.Artikel] = value; }
        }

        /// <summary>
        /// The quantity is a float read through GetSingle, while TBestellpos keeps its own Anzahl
        /// as a decimal.
        /// </summary>
        public float Anzahl
        {
            get { return this.GetSingle((int) Columns.Anzahl); }
            set { this[(int) Columns.Anzahl] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.BestellPos, "kBestellPos");
            RegisterColumn((int) Columns.Stueckliste, "kStueckliste");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Anzahl, "fAnzahl");
        }
    }
}
