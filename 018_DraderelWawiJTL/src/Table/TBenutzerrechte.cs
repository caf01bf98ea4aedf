using Draderel.Common.Database;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tbenutzerrechte
    /// </summary>
    public sealed class TBenutzerrechte : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TBenutzerrechte() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tbenutzerrechte";
        /// <summary>
        /// Die ID des Benutzers.
        /// </summary>
        public long Benutzer
        {
            get => GetInt64((int)Columns.Benutzer);
            set => this[(int)Columns.Benutzer] = value;
        }
        /// <summary>
        /// Die Bitmap der Rechte des Nutzers.
        /// </summary>
        public long Rechte
        {
            // The rights are a bit set stored in a single 64-bit value in nRechte.
            get => GetInt64((int)Columns.Rechte);
            set => this[(int)Columns.Rechte] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Each user's rights are a separate row that points to the user through kBenutzer.
            RegisterColumn((int)Columns.ID, "kBenutzerRechte");
            RegisterColumn((int)Columns.Benutzer, "kBenutzer");
            RegisterColumn((int)Columns.Rechte, "nRechte");
        }

        /// <summary>
        /// Columns from Benutzerrechte
        /// </summary>
        public enum Columns : int
        {
            /// <summary>
            /// The member order defines the column indices and must match RegisterColumns.
            /// </summary>
            ID,
            Benutzer,
            Rechte
        }
    }
}
