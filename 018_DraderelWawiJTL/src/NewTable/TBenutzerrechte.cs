/*
 * Maps the user rights table: each row, keyed by kBenutzerRechte, links a user through kBenutzer
 * to an integer rights value in nRechte. GetOrCreateUnicornBenutzer inserts one such row for its
 * service user. The registration indexes must match the Columns ordinals that the accessors use.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TBenutzerrechte : WawiTable
    {
        public enum Columns
        {
            ID,
            Benutzer,
            Rechte,
        }

        public TBenutzerrechte() 
            : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tbenutzerrechte"; }
        }

        public int Benutzer
        {
            get { return GetInt32((int)Columns.Benutzer); }
            set { this[(int)Columns.Benutzer] = value; }
        }

        public int Rechte
        {
            get { return GetInt32((int)Columns.Rechte); }
            set { this[(int)Columns.Rechte] = value; }
        }

        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kBenutzerRechte");
            base.RegisterColumn(1, "kBenutzer");
            base.RegisterColumn(2, "nRechte");
        }
    }
}
