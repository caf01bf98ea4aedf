/*
 * Maps rows of the tPreisDetail table to typed properties, each reading and writing the base
 * indexer at the position of its Columns member. HasId is false, so WawiTable.PreInsert fetches no
 * key for it.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TPreisDetail : WawiTable
    {
        public TPreisDetail() : base(typeof(Columns))
        {
        }

        public override string TableName => "tPreisDetail";

        /// <summary>
        /// Returning false makes WawiTable.PreInsert skip the key procedure, so inserts carry no
        /// generated Id.
        /// </summary>
        public override bool HasId => false;

        public int Preis
        {
            get => GetInt32((int)Columns.Preis);
            set => this[(int)Columns.Preis] = value;
        }

        public int AnzahlAb
        {
            get => GetInt32((int)Columns.AnzahlAb);
            set => this[(int)Columns.AnzahlAb] = value;
        }

        public decimal NettoPreis
        {
            get => GetDecimal((int)Columns.NettoPreis);
            set => this[(int)Columns.NettoPreis] = value;
        }

        public decimal Prozent
        {
            get => GetDecimal((int)Columns.Prozent);
            set => this[(int)Columns.Prozent] = value;
        }

        /// <summary>
        /// Binds each enum position to its database column name. The property accessors use the
        /// same positions, so the two must stay in step.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Preis, "kPreis");
            RegisterColumn((int)Columns.AnzahlAb, "nAnzahlAb");
            RegisterColumn((int)Columns.NettoPreis, "fNettoPreis");
            RegisterColumn((int)Columns.Prozent, "fProzent");
        }

        public enum Columns
        {
            Preis,
            AnzahlAb,
            NettoPreis,
            Prozent,
        }
    }
}
