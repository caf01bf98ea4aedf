using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The versandklasse table object.</summary>
    public sealed class TVersandklasse : WawiTable, ITransformable<Versandklasse>
    {
        /// <summary>Initializes a new instance of the <see cref="TVersandklasse"/> class.</summary>
        public TVersandklasse()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tVersandklasse";

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.ID, "kVersandklasse"); // PK
            // Columns must be registered in the table's own order, because selects that use
            // 'TABLE.*' match values by position.
            RegisterColumn((int)Columns.Name, "cName");
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            ID,

            /// <summary>The name column.</summary>
            Name
        }

        /// <summary>Convert.</summary>
        /// <returns>The converted object.</returns>
        public Versandklasse Convert()
        {
            // Only the id and the name are copied; other properties of Versandklasse keep their
            // defaults.
            var klasse = new Versandklasse();

            klasse.WawiId = Id;
            klasse.Name = Name;

            return klasse;
        }
    }
}
