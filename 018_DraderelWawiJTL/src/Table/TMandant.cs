using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tMandant
    /// </summary>
    public sealed class TMandant : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TMandant() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tMandant";
        /// <summary>
        /// Gibt den Name des Mandanten zurück.
        /// </summary>
        public string Name
        {
            // The tenant name as stored in cName.
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }
        /// <summary>
        /// Gibt den Namen oder die Adresse der Datenbank zurück.
        /// </summary>
        public string DB
        {
            get => (string)this[(int)Columns.DB];
            set => this[(int)Columns.DB] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // The tenant ID registered here is the one used for the per-tenant user links written
            // by TBenutzer.
            RegisterColumn((int)Columns.ID, "kMandant");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.DB, "cDB");
        }

        /// <summary>
        /// Columns from TMandant
        /// </summary>
        public enum Columns : int
        {
            /// <summary>
            /// The member order defines the column indices and must match RegisterColumns.
            /// </summary>
            ID,
            Name,
            DB
        }
    }
}
