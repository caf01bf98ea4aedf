using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>The bestell hinweis table object.</summary>
    public sealed class TBestellHinweis : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TBestellHinweis"/> class.</summary>
        public TBestellHinweis()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tBestellHinweis";

        /// <summary>Gets or sets the text.</summary>
        public string Text
        {
            get => (string)this[(int)Columns.Text];
            set => this[(int)Columns.Text] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.Id, "kBestellHinweis"); // PK
            RegisterColumn((int)Columns.Text, "cText");
        }

        /// <summary>Creates the new bestell hinweis.</summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="text">The text.</param>
        /// <returns>The bestell hinweis id.</returns>
        public static long CreateNewBestellHinweis(DatabaseConnector wawi, string text)
        {
            var bestellHinweis = new TBestellHinweis { Text = text };

            // Insert errors are raised to the caller, so a failed insert returns no id.
            ExceptionUtils.DoCatched(
                () => { wawi.Insert(bestellHinweis); },
                false,
                Log.LogLevel.Verbose,
                throwUp: true);

            return bestellHinweis.Id;
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            Id,

            /// <summary>The text.</summary>
            Text
        }
    }
}
