using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Wawi-Tabelle tBenutzerFirma
    /// </summary>
    public sealed class TBenutzerFirma : WawiTable
    {
        /// <summary>
        /// Erstellt die Klasse.
        /// </summary>
        public TBenutzerFirma() : base(typeof(Columns)) { }

        /// <summary>
        /// The name of the underlying table.
        /// </summary>
        /// <remarks>Warning: Case sensitive when using MySQL!</remarks>
        public override string TableName => "tBenutzerFirma";
        /// <summary>
        /// Die Tabelle hat kein eigenes ID-Feld.
        /// </summary>
        public override bool HasId => false;
        /// <summary>
        /// Gibt die ID des Benutzers zurück.
        /// </summary>
        public int Benutzer
        {
            // This table has no own ID. A row is identified by the combination of user, company
            // and tenant.
            get => GetInt32((int)Columns.Benutzer);
            set => this[(int)Columns.Benutzer] = value;
        }
        /// <summary>
        /// Gibt die ID der Firma zurück.
        /// </summary>
        public int Firma
        {
            get => GetInt32((int)Columns.Firma);
            set => this[(int)Columns.Firma] = value;
        }
        /// <summary>
        /// Gibt die ID des Mandanten zurück.
        /// </summary>
        public int Mandant
        {
            get => GetInt32((int)Columns.Mandant);
            set => this[(int)Columns.Mandant] = value;
        }

        /// <summary>
        /// Registers the wawi columns in the TableObject.
        /// </summary>
        protected override void RegisterColumns()
        {
            // No ID column is registered, which matches HasId returning false.
            RegisterColumn((int)Columns.Benutzer, "kBenutzer");
            RegisterColumn((int)Columns.Firma, "kFirma");
            RegisterColumn((int)Columns.Mandant, "kMandant");
        }

        /// <summary>
        /// Columns from TBenutzerFirma
        /// </summary>
        public enum Columns : int
        {
            Benutzer,
            Firma,
            Mandant
        }
    }
}
