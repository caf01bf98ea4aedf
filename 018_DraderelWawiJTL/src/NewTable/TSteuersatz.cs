/*
 * Maps the tSteuersatz table, whose rows tie a tax zone and a tax class to a decimal rate, with a
 * priority and three further integer key columns. It defines columns and typed accessors and no
 * query methods of its own.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TSteuersatz : WawiTable
    {
        public TSteuersatz() : base(typeof (Columns))
        {
        }

        public override string TableName => "tSteuersatz";

        /// <summary>
        /// The key member here is named Id rather than ID. Its position 0 must stay matched to
        /// kSteuersatz in RegisterColumns.
        /// </summary>
        public enum Columns
        {
            Id,
            Steuerzone,
            Steuerklasse,
            Steuersatz,
            Prio,
            StSchl,
            StSchlIGL,
            StSchlUStIGL
        }

        public int Steuerzone
        {
            get => GetInt32((int) Columns.Steuerzone);
            set => this[(int) Columns.Steuerzone] = value;
        }

        public int Steuerklasse
        {
            get => GetInt32((int) Columns.Steuerklasse);
            set => this[(int) Columns.Steuerklasse] = value;
        }

        /// <summary>
        /// The rate is read with GetDecimal. Prio is a byte, so its range is 0 to 255.
        /// </summary>
        public decimal Steuersatz
        {
            get => GetDecimal((int) Columns.Steuersatz);
            set => this[(int) Columns.Steuersatz] = value;
        }

        public byte Prio
        {
            get => GetByte((int) Columns.Prio);
            set => this[(int) Columns.Prio] = value;
        }

        public int StSchl
        {
            get => GetInt32((int) Columns.StSchl);
            set => this[(int) Columns.StSchl] = value;
        }

        public int StSchlIGL
        {
            get => GetInt32((int) Columns.StSchlIGL);
            set => this[(int) Columns.StSchlIGL] = value;
        }

        public int StSchlUStIGL
        {
            get => GetInt32((int) Columns.StSchlUStIGL);
            set => this[(int) Columns.StSchlUStIGL] = value;
        }

        /// <summary>
        /// Every enum member is bound here, so the enum order and these registrations must change
        /// together.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Id, "kSteuersatz");
            RegisterColumn((int) Columns.Steuerzone, "kSteuerzone");
            RegisterColumn((int) Columns.Steuerklasse, "kSteuerklasse");
            RegisterColumn((int) Columns.Steuersatz, "fSteuersatz");
            RegisterColumn((int) Columns.Prio, "nPrio");
            RegisterColumn((int) Columns.StSchl, "kStSchl");
            RegisterColumn((int) Columns.StSchlIGL, "kStSchlIGL");
            RegisterColumn((int) Columns.StSchlUStIGL, "kStSchlUStIGL");
        }
    }
}
