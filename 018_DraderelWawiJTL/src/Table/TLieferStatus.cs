using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tLieferStatus
    /// </summary>
    public class TLieferStatus : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TLieferStatus() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tLieferStatus";
        /// <summary>
        /// Gibt die ID der Sprache zurück.
        /// </summary>
        public int Sprache
        {
            // A status text is tied to one language, so the same status can appear once per
            // language.
            get => GetInt32((int)Columns.Sprache);
            set => this[(int)Columns.Sprache] = value;
        }
        /// <summary>
        /// Gibt den Text zum Lieferstatus zurück.
        /// </summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Columns are registered as ID, language and text in enum order.
            RegisterColumn((int)Columns.ID, "kLieferStatus");
            RegisterColumn((int)Columns.Sprache, "kSprache");
            RegisterColumn((int)Columns.Name, "cName");
        }

        /// <summary>
        /// Columns from TLieferStatus
        /// </summary>
        public enum Columns : int
        {
            /// <summary>
            /// The member order defines the column indices.
            /// </summary>
            ID,
            Sprache,
            Name
        }
    }
}
